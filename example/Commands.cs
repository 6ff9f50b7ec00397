// The start's input: the lines a person types, passed on to the scene as Unity's input would pass them.
// click PATH · type PATH TEXT · pick PATH N · toggle PATH · wait SECONDS · show · quit
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Each command works on the live object tree: Handle splits a typed line and acts on it, Target
/// turns a path into an active component or logs why it can't, and Show prints the active tree with
/// child paths in the Name[n] form that Find reads back.
/// </summary>
public static class Commands
{
	/// <summary>Until when a wait command holds the input back (Time.time).</summary>
	public static float WaitUntil;

	// PATH: names from a root joined by '/', Name[n] for the n-th child of that name.
	public static GameObject Find(string path)
	{
		// The search starts among the scene's roots and, after each matched part, narrows to the
		// children of that match.
		var candidates = Engine.Roots.Select(r => r.transform).ToList();
		Transform found = null;
		foreach (var part in path.Split('/'))
		{
			string name = part;
			// open > 0 needs at least one character before the bracket, so a part that is only
			// "[2]" is looked up as a literal name. When the number does not parse, TryParse
			// leaves index at 0 and the whole part stays the name, so "Row[x]" looks for an object
			// named "Row[x]".
			int index = 0, open = part.LastIndexOf('[');
			if (open > 0 && part.EndsWith("]") && int.TryParse(part.Substring(open + 1, part.Length - open - 2), out index))
				name = part.Substring(0, open);
			// Skip counts only siblings with this name, so "Item[1]" is the second Item even with
			// other names between. A negative number skips nothing and gives the first. Inactive
			// objects count too, which is what Show's numbering counts.
			found = candidates.Where(t => t.gameObject.name == name).Skip(index).FirstOrDefault();
			if (found == null) return null;
			candidates = Enumerable.Range(0, found.childCount).Select(found.GetChild).ToList();
		}
		return found.gameObject;
	}

	/// <summary>
	/// The reason for a failed lookup is logged here, so callers only need to check for null.
	/// </summary>
	static T Target<T>(string path) where T : Component
	{
		var go = Find(path);
		if (go == null) Say(path + ": no such object");
		else if (!go.activeInHierarchy) Say(path + ": not active");
		else if (go.GetComponent<T>() == null) Say(path + ": no " + typeof(T).Name);
		else return go.GetComponent<T>();
		return null;
	}

	static void Say(string text) { Debug.Log("> " + text); }

	public static void Handle(string line)
	{
		// With a count of 3, the third word keeps its inner spaces, so "type Login/Ac hello world"
		// sets the text "hello world".
		string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0) return;
		// One-word commands get an empty path. For click, type, pick or toggle, that path matches
		// no object, and Target reports it.
		string path = words.Length > 1 ? words[1] : "";
		switch (words[0])
		{
			case "click":
				var button = Target<Button>(path);
				// A button that is not interactable is refused, as a real click would be. The ?.
				// covers the null from Target, whose reason was already logged.
				if (button != null && !button.interactable) Say(path + ": not interactable");
				else button?.onClick.Invoke();
				break;
			case "type":
				var field = Target<InputField>(path);
				if (field == null) break;
				// Select handlers run first, as when the field is focused. Then the text is set
				// and onEndEdit fires with it, which in Scene reaches CallKeyboard.EndEdit.
				foreach (var handler in field.gameObject.GetComponents<ISelectHandler>())
					Engine.Guard(() => handler.OnSelect(new BaseEventData()));
				field.text = words.Length > 2 ? words[2] : "";
				field.onEndEdit.Invoke(field.text);
				break;
			case "pick":
				var dropdown = Target<Dropdown>(path);
				if (dropdown != null && words.Length > 2) dropdown.value = int.Parse(words[2]);
				break;
			case "toggle":
				var toggle = Target<Toggle>(path);
				if (toggle != null) toggle.isOn = !toggle.isOn;
				break;
			case "wait":
				// Program takes no further line while Time.time is below this value. For example,
				// "wait 2" at Time.time 3 holds input until 5. The invariant culture makes "0.5"
				// parse the same under any locale.
				WaitUntil = Time.time + float.Parse(path, CultureInfo.InvariantCulture);
				break;
			case "show":
				var text = new StringBuilder();
				foreach (var root in Engine.Roots) Show(root.transform, root.name, text);
				Debug.Log(text.ToString().TrimEnd());
				break;
			case "quit":
				Application.Quit();
				break;
			default:
				Say("unknown command: " + words[0]);
				break;
		}
	}

	/// <summary>
	/// An inactive object returns before its children are visited, so a hidden subtree prints
	/// nothing.
	/// </summary>
	static void Show(Transform t, string path, StringBuilder text)
	{
		var go = t.gameObject;
		if (!go.activeInHierarchy) return;
		text.Append(path);
		var label = go.GetComponent<Text>();
		if (label != null) text.Append(" text=\"" + label.text + "\"");
		var field = go.GetComponent<InputField>();
		if (field != null) text.Append(" input=\"" + field.text + "\"");
		var dropdown = go.GetComponent<Dropdown>();
		if (dropdown != null) text.Append(" options=[" + string.Join(", ", dropdown.options.Select(o => o.text)) + "] value=" + dropdown.value);
		var toggle = go.GetComponent<Toggle>();
		if (toggle != null) text.Append(" isOn=" + toggle.isOn);
		var button = go.GetComponent<Button>();
		if (button != null) text.Append(button.interactable ? " [button]" : " [button, off]");
		var image = go.GetComponent<RawImage>();
		if (image != null) text.Append(" texture=" + Bytes(image.texture));
		var renderer = go.GetComponent<MeshRenderer>();
		if (renderer != null) text.Append(" texture=" + Bytes(renderer.material.mainTexture));
		if (go.GetComponent<Camera>() != null) text.Append(" rotation=" + t.rotation);
		var player = go.GetComponent<RenderHeads.Media.AVProVideo.MediaPlayer>();
		if (player != null) text.Append(" time=" + Ms(player.Control.GetCurrentTimeMs()) + "/" + Ms(player.Info.GetDurationMs()) + "ms" + (player.Control.IsPlaying() ? " playing" : " paused"));
		text.AppendLine();
		for (int i = 0; i < t.childCount; i++)
		{
			var child = t.GetChild(i);
			string name = child.gameObject.name;
			// A suffix is added only when siblings share a name. Its number counts the same-named
			// siblings before this one, active or not, so children A, B, A print as A[0], B and
			// A[1].
			int same = Enumerable.Range(0, t.childCount).Count(k => t.GetChild(k).gameObject.name == name);
			int index = Enumerable.Range(0, i).Count(k => t.GetChild(k).gameObject.name == name);
			Show(child, path + "/" + name + (same > 1 ? "[" + index + "]" : ""), text);
		}
	}

	/// <summary>
	/// "0.#" keeps at most one decimal: 1234.56 gives "1234.6", and 2000 gives "2000".
	/// </summary>
	static string Ms(float ms) { return ms.ToString("0.#", CultureInfo.InvariantCulture); }

	static string Bytes(Texture texture)
	{
		// Only a Texture2D with kept image bytes reports a size. A null or any other texture gives
		// "none".
		return texture is Texture2D t2 && t2.imageData != null ? t2.imageData.Length + " bytes" : "none";
	}
}
