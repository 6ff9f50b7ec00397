// Stand-in for the Unity engine (not the real engine): the object model the scripts use.
// GameObjects with a hierarchy, activation and components; Instantiate and Destroy.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute { }

#pragma warning disable CS0660, CS0661 // Equals stays reference equality, for the engine's own lists.
	public class Object
	{
		internal bool destroyed;

		public string name { get; set; }

		// As in Unity, a destroyed object compares equal to null.
		public static bool operator ==(Object a, Object b)
		{
			bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
			if (aNull || bNull) return aNull && bNull;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

#pragma warning restore CS0660, CS0661

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
		{
			GameObject source = original as GameObject ?? (original as Component).gameObject;
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject clone = CloneTree(source, map);
			foreach (var pair in map.ToList())
				if (pair.Key is Component c && !(c is Transform))
					CopyFields(c, (Component)pair.Value, map);
			clone.name = source.name + "(Clone)";
			clone.transform.position = position;
			clone.transform.rotation = rotation;
			clone.transform.AttachTo(parent);
			if (parent is null) Engine.roots.Add(clone);
			if (clone.activeInHierarchy) Engine.Propagate(clone, true);
			return original is GameObject ? clone as T : map[original] as T;
		}

		static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
		{
			var clone = new GameObject(source.name, false);
			clone.activeSelf = source.activeSelf;
			map[source] = clone;
			map[source.transform] = clone.transform;
			clone.transform.position = source.transform.position;
			clone.transform.rotation = source.transform.rotation;
			foreach (var c in source.components)
			{
				if (c is Transform) continue;
				var copy = (Component)Activator.CreateInstance(c.GetType(), true);
				clone.Attach(copy);
				map[c] = copy;
			}
			foreach (var child in source.transform.children)
				CloneTree(child.gameObject, map).transform.AttachTo(clone.transform);
			return clone;
		}

		// Copies what Unity serializes: public and [SerializeField] fields. Runtime listeners of UnityEvents are not copied.
		static void CopyFields(Component from, Component to, Dictionary<object, object> map)
		{
			for (Type t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
			{
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
					// Every UnityEvent field is skipped, so the clone keeps the fresh event its
					// constructor made. Unity would copy the persistent listeners set in the
					// inspector.
					if (typeof(Events.UnityEventBase).IsAssignableFrom(f.FieldType)) continue;
					object value = f.GetValue(from);
					// Values that are not part of the cloned tree are copied by reference, so an
					// array or list is shared with the original. Unity's Instantiate gives the
					// clone its own serialized copy.
					if (value != null && map.TryGetValue(value, out object mapped)) value = mapped;
					f.SetValue(to, value);
				}
			}
		}

		public static void Destroy(Object obj) { Destroy(obj, 0f); }

		public static void Destroy(Object obj, float t)
		{
			if (obj is null) return;
			Engine.ScheduleDestroy(obj, t);
		}

		internal virtual void DestroyNow() { destroyed = true; }

		/// <summary>
		/// This stub does nothing here, while Unity marks the object to survive scene loads.
		/// </summary>
		public static void DontDestroyOnLoad(Object target) { }

		public static T FindObjectOfType<T>() where T : Object
		{
			foreach (var root in Engine.Roots)
				foreach (var go in root.SelfAndDescendants())
					if (go.activeInHierarchy)
						foreach (var c in go.components)
							if (c is T found) return found;
			return null;
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		public bool activeSelf { get; internal set; } = true;
		public Transform transform { get; }

		public GameObject(string name) : this(name, true) { }

		internal GameObject(string name, bool root)
		{
			this.name = name;
			transform = new Transform();
			Attach(transform);
			if (root) Engine.roots.Add(this);
		}

		public bool activeInHierarchy
		{
			get { return !destroyed && activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy); }
		}

		internal void Attach(Component c)
		{
			c.gameObject = this;
			components.Add(c);
			if (c is MonoBehaviour b) Engine.behaviours.Add(b);
		}

		public T AddComponent<T>() where T : Component, new()
		{
			var c = new T();
			Attach(c);
			if (c is MonoBehaviour b && activeInHierarchy) Engine.Enable(b);
			return c;
		}

		public T GetComponent<T>()
		{
			foreach (var c in components)
				if (c is T found) return found;
			return default(T);
		}

		public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }

		public void SetActive(bool value)
		{
			if (destroyed || value == activeSelf) return;
			bool was = activeInHierarchy;
			activeSelf = value;
			if (was != activeInHierarchy) Engine.Propagate(this, !was);
		}

		internal IEnumerable<GameObject> SelfAndDescendants()
		{
			yield return this;
			foreach (var child in transform.children.ToList())
				foreach (var go in child.gameObject.SelfAndDescendants())
					yield return go;
		}

		/// <summary>
		/// This stub matches the whole name only, so a path like "A/B" finds nothing, while Unity's
		/// GameObject.Find also accepts such a path.
		/// </summary>
		public static GameObject Find(string name)
		{
			foreach (var root in Engine.Roots)
				foreach (var go in root.SelfAndDescendants())
					if (go.activeInHierarchy && go.name == name) return go;
			return null;
		}

		internal override void DestroyNow()
		{
			if (destroyed) return;
			if (activeInHierarchy) Engine.Propagate(this, false);
			foreach (var go in SelfAndDescendants().ToList())
			{
				go.destroyed = true;
				foreach (var c in go.components)
				{
					c.destroyed = true;
					if (c is MonoBehaviour b) Engine.Forget(b);
				}
			}
			transform.AttachTo(null);
			Engine.roots.Remove(this);
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }

		internal override void DestroyNow()
		{
			destroyed = true;
			gameObject.components.Remove(this);
			if (this is MonoBehaviour b) Engine.Forget(b);
		}
	}

	public class Transform : Component
	{
		internal readonly List<Transform> children = new List<Transform>();
		public Transform parent { get; private set; }
		public Vector3 position;
		public Quaternion rotation = Quaternion.identity;

		public int childCount { get { return children.Count; } }

		public Transform GetChild(int index) { return children[index]; }

		internal void AttachTo(Transform newParent)
		{
			parent?.children.Remove(this);
			parent = newParent;
			newParent?.children.Add(this);
		}

		public void SetParent(Transform newParent)
		{
			bool was = gameObject.activeInHierarchy;
			if (parent is null) Engine.roots.Remove(gameObject);
			AttachTo(newParent);
			if (newParent is null) Engine.roots.Add(gameObject);
			if (was != gameObject.activeInHierarchy) Engine.Propagate(gameObject, !was);
		}

		public Transform Find(string path)
		{
			Transform t = this;
			foreach (var part in path.Split('/'))
			{
				t = t.children.FirstOrDefault(c => c.gameObject.name == part);
				if (t is null) return null;
			}
			return t;
		}

		public void Rotate(Vector3 eulers) { rotation = rotation * Quaternion.Euler(eulers); }
	}
}
