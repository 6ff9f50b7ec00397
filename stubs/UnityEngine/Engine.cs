// Stand-in for the Unity engine (not the real engine): MonoBehaviour, its messages, coroutines and invokes,
// and Engine, the one entry that is not Unity's: it runs the frame loop for the start and the tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	public class MonoBehaviour : Component
	{
		internal bool awoken, enabledNow, started;

		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine); }

		public Coroutine StartCoroutine(string methodName)
		{
			var m = Engine.FindMethod(GetType(), methodName);
			return StartCoroutine((IEnumerator)m.Invoke(this, null));
		}

		public void StopAllCoroutines()
		{
			foreach (var co in Engine.coroutines.Where(c => ReferenceEquals(c.owner, this))) co.stopped = true;
		}

		public void Invoke(string methodName, float time) { InvokeRepeating(methodName, time, 0f); }

		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			Engine.invokes.Add(new Engine.Invocation { owner = this, method = methodName, next = Time.time + time, rate = repeatRate });
		}

		public void CancelInvoke(string methodName) { Engine.invokes.RemoveAll(i => ReferenceEquals(i.owner, this) && i.method == methodName); }

		public static void print(object message) { Debug.Log(message); }
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal IEnumerator routine;
		internal MonoBehaviour owner;
		internal bool stopped;
		internal int resumeFrame;
		internal float resumeTime;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public static class Time
	{
		static readonly Stopwatch clock = Stopwatch.StartNew();
		/// <summary>
		/// Set by Frame from a stopwatch, so it is wall-clock seconds; there is no timeScale, so it
		/// can't be slowed or paused as Unity's can.
		/// </summary>
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static int frameCount { get; internal set; }
		internal static float Now { get { return (float)clock.Elapsed.TotalSeconds; } }
	}

	public static class Engine
	{
		internal class Invocation { public MonoBehaviour owner; public string method; public float next, rate; }

		internal static readonly List<GameObject> roots = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<Invocation> invokes = new List<Invocation>();
		static readonly List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
		static readonly object logLock = new object();

		/// <summary>The scene's root objects, in the order they were made.</summary>
		public static IReadOnlyList<GameObject> Roots { get { return roots.ToList(); } }

		/// <summary>Set by Application.Quit.</summary>
		public static bool QuitRequested { get; internal set; }

		internal static MethodInfo FindMethod(Type type, string name)
		{
			string key = type.FullName + "." + name;
			lock (methods)
			{
				if (methods.TryGetValue(key, out var found)) return found;
				for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
					found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.FirstOrDefault(m => m.Name == name && m.GetParameters().Length == 0);
				return methods[key] = found;
			}
		}

		static void Send(MonoBehaviour b, string message)
		{
			var m = FindMethod(b.GetType(), message);
			if (m != null) Guard(() => m.Invoke(b, null));
		}

		/// <summary>Runs an action; an exception is logged and the loop goes on.</summary>
		public static void Guard(Action action)
		{
			try { action(); }
			catch (Exception e) { LogException(e is TargetInvocationException && e.InnerException != null ? e.InnerException : e); }
		}

		internal static void LogException(Exception e)
		{
			string where = (e.StackTrace ?? "").Split('\n')[0].Trim();
			Log("Exception", e.GetType().Name + ": " + e.Message.Split('\n')[0].Trim() + " " + where);
		}

		internal static void Log(string level, object message)
		{
			lock (logLock) Console.WriteLine(level == null ? "" + message : level + ": " + message);
		}

		internal static void Enable(MonoBehaviour b)
		{
			if (!b.awoken)
			{
				b.awoken = true;
				Send(b, "Awake");
			}
			if (b.enabledNow || !b.gameObject.activeInHierarchy) return;
			b.enabledNow = true;
			Send(b, "OnEnable");
		}

		static void Disable(MonoBehaviour b)
		{
			if (!b.enabledNow) return;
			b.enabledNow = false;
			Send(b, "OnDisable");
			b.StopAllCoroutines();
		}

		// Sends the messages of an activation (on) or a deactivation of go in the hierarchy to it and its active children.
		internal static void Propagate(GameObject go, bool on)
		{
			if (go.destroyed || go.activeInHierarchy != on) return;
			foreach (var b in go.components.OfType<MonoBehaviour>().ToList())
				if (on) Enable(b); else Disable(b);
			foreach (var child in go.transform.children.ToList())
				if (child.gameObject.activeSelf) Propagate(child.gameObject, on);
		}

		internal static void Forget(MonoBehaviour b)
		{
			behaviours.Remove(b);
			b.StopAllCoroutines();
			invokes.RemoveAll(i => ReferenceEquals(i.owner, b));
		}

		internal static void ScheduleDestroy(Object obj, float delay)
		{
			pendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			var co = new Coroutine { routine = routine, owner = owner };
			coroutines.Add(co);
			Step(co);
			return co;
		}

		static void Step(Coroutine co)
		{
			bool more = false;
			Guard(() => more = co.routine.MoveNext());
			if (!more || co.stopped)
			{
				co.stopped = true;
				return;
			}
			co.resumeFrame = Time.frameCount + 1;
			// Only WaitForSeconds is waited out; any other yielded value, a nested Coroutine
			// included, resumes on the next frame, whereas Unity waits for a nested coroutine to
			// finish.
			co.resumeTime = co.routine.Current is WaitForSeconds w ? Time.time + w.seconds : 0f;
		}

		/// <summary>Runs one frame: Start, Update, coroutines, invokes, then the destroys that are due.</summary>
		public static void Frame()
		{
			float now = Time.Now;
			Time.deltaTime = now - Time.time;
			Time.time = now;
			Time.frameCount++;
			var active = behaviours.ToList();
			foreach (var b in active)
				if (b.enabledNow && !b.started && !b.destroyed)
				{
					b.started = true;
					// Start is invoked like any other message, so a Start that returns IEnumerator
					// is created but never stepped; Unity runs such a Start as a coroutine.
					Send(b, "Start");
				}
			// Frame sends no LateUpdate or FixedUpdate, which Unity calls every frame or physics
			// step.
			foreach (var b in active)
				if (b.enabledNow && b.started && !b.destroyed) Send(b, "Update");
			foreach (var co in coroutines.ToList())
				if (!co.stopped && Time.frameCount >= co.resumeFrame && Time.time >= co.resumeTime) Step(co);
			coroutines.RemoveAll(c => c.stopped);
			foreach (var i in invokes.ToList())
			{
				if (Time.time < i.next || !i.owner.enabledNow || !invokes.Contains(i)) continue;
				if (i.rate > 0) i.next += i.rate; else invokes.Remove(i);
				var m = FindMethod(i.owner.GetType(), i.method);
				Guard(() => m.Invoke(i.owner, null));
			}
			foreach (var pair in pendingDestroy.Where(p => p.Value <= Time.time).ToList())
			{
				pendingDestroy.Remove(pair);
				Guard(pair.Key.DestroyNow);
			}
		}

		/// <summary>Runs frames until Application.Quit, calling betweenFrames before each; then sends OnApplicationQuit.</summary>
		public static void Run(Action betweenFrames, int frameMs)
		{
			while (!QuitRequested)
			{
				Guard(betweenFrames);
				if (QuitRequested) break;
				Frame();
				Thread.Sleep(frameMs);
			}
			// Only OnApplicationQuit is sent on leaving; Unity then also sends OnDisable and
			// OnDestroy as objects are unloaded.
			foreach (var b in behaviours.ToList()) Send(b, "OnApplicationQuit");
		}

		/// <summary>Unloads the scene: every object is destroyed at once and the loop's state is cleared.</summary>
		public static void Reset()
		{
			foreach (var root in roots.ToList()) Guard(root.DestroyNow);
			roots.Clear();
			behaviours.Clear();
			coroutines.Clear();
			invokes.Clear();
			pendingDestroy.Clear();
			QuitRequested = false;
		}
	}
}
