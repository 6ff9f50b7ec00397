// Stand-in for the Unity engine (not the real engine): UnityEvents, the UI components the scripts use, and the select event.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

	public abstract class UnityEventBase
	{
		readonly List<Delegate> listeners = new List<Delegate>();

		protected void Add(Delegate d) { listeners.Add(d); }

		// Each listener runs; one that throws is logged and the others still run.
		protected void InvokeAll(params object[] args)
		{
			foreach (var d in listeners.ToList()) Engine.Guard(() => d.DynamicInvoke(args));
		}
	}

	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { Add(call); }
		public void Invoke() { InvokeAll(); }
	}

	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { Add(call); }
		public void Invoke(T0 arg0) { InvokeAll(arg0); }
	}

	public class UnityEvent<T0, T1, T2> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1, T2> call) { Add(call); }
		public void Invoke(T0 arg0, T1 arg1, T2 arg2) { InvokeAll(arg0, arg1, arg2); }
	}
}

namespace UnityEngine.EventSystems
{
	public class BaseEventData { }

	public interface ISelectHandler
	{
		void OnSelect(BaseEventData eventData);
	}
}

namespace UnityEngine.UI
{
	public class Graphic : MonoBehaviour
	{
		public Color color = Color.white;

		/// <summary>Stand-in only: the alpha the last CrossFadeAlpha fades to (nothing is drawn).</summary>
		[SerializeField] float fadeAlpha = 1f;
		public float targetAlpha { get { return fadeAlpha; } }

		/// <summary>
		/// Sets the stored alpha at once and ignores duration and ignoreTimeScale, unlike Unity,
		/// which fades the CanvasRenderer alpha over the given duration.
		/// </summary>
		public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { fadeAlpha = alpha; }
	}

	public class Text : Graphic
	{
		public string text = "";
	}

	public class RawImage : Graphic
	{
		public Texture texture;
	}

	public class Button : MonoBehaviour
	{
		public class ButtonClickedEvent : UnityEvent { }

		public ButtonClickedEvent onClick = new ButtonClickedEvent();
		public bool interactable = true;
	}

	public class Toggle : MonoBehaviour
	{
		public class ToggleEvent : UnityEvent<bool> { }

		public ToggleEvent onValueChanged = new ToggleEvent();
		[SerializeField] bool m_IsOn;

		public bool isOn
		{
			get { return m_IsOn; }
			set
			{
				if (m_IsOn == value) return;
				m_IsOn = value;
				onValueChanged.Invoke(value);
			}
		}
	}

	public class Dropdown : MonoBehaviour
	{
		public class OptionData
		{
			public string text;
			public OptionData(string text) { this.text = text; }
		}

		public class DropdownEvent : UnityEvent<int> { }

		public List<OptionData> options = new List<OptionData>();
		public DropdownEvent onValueChanged = new DropdownEvent();
		[SerializeField] int m_Value;

		public int value
		{
			get { return m_Value; }
			set
			{
				int v = Math.Max(0, Math.Min(value, options.Count - 1));
				if (v == m_Value) return;
				m_Value = v;
				onValueChanged.Invoke(v);
			}
		}

		public void ClearOptions()
		{
			options.Clear();
			m_Value = 0;
		}

		public void AddOptions(List<string> texts) { options.AddRange(texts.Select(t => new OptionData(t))); }
	}

	public class InputField : MonoBehaviour
	{
		public class SubmitEvent : UnityEvent<string> { }

		public string text = "";
		public SubmitEvent onEndEdit = new SubmitEvent();
	}
}

namespace UnityEngine.Networking
{
	// Named by a using in WaterfallDP; nothing of it is called.
	internal static class NamespaceMarker { }
}

namespace TMPro
{
	// Named by a using in Login; nothing of it is called.
	internal static class NamespaceMarker { }
}
