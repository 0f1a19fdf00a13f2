// Stand-in for the Unity player loop and scene loading: runs Awake/OnEnable/Start/Update/coroutines/LateUpdate/OnGUI a frame at a time.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class PlayerLoop
	{
		internal static readonly List<GameObject> s_objects = new List<GameObject>();
		internal static readonly List<Object> s_pendingDestroy = new List<Object>();
		internal static bool s_buildingAsset;
		static readonly List<(float time, Action action, MonoBehaviour owner, string method)> s_scheduled = new List<(float, Action, MonoBehaviour, string)>();
		static readonly Dictionary<string, Action> s_sceneBuilders = new Dictionary<string, Action>();
		static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();
		static string s_pendingScene;

		/// The fixed time step of one frame, in seconds.
		public const float FrameTime = 0.05f;
		public static int FrameCount { get; private set; }
		public static string CurrentScene { get; private set; }

		/// The host registers one builder per scene name that Application.LoadLevel asks for.
		public static void RegisterScene(string name, Action builder) { s_sceneBuilders[name] = builder; }

		/// Builds the named scene now: ends the current scene's objects (but those kept with DontDestroyOnLoad), then runs its builder.
		public static void LoadScene(string name)
		{
			s_pendingScene = null;
			foreach (var go in s_objects.Where(g => g.transform.parent == null && !g.m_keepOnLoad).ToArray()) go.DestroyNow();
			if (!s_sceneBuilders.TryGetValue(name, out Action builder)) throw new ArgumentException("No scene named " + name);
			CurrentScene = name;
			builder();
		}
		internal static void RequestScene(string name) { s_pendingScene = name; }

		/// Ends every object, kept or not, and starts the clock and Random over (a fresh start of the player).
		public static void Reset()
		{
			foreach (var go in s_objects.Where(g => g.transform.parent == null).ToArray()) go.DestroyNow();
			s_scheduled.Clear();
			s_pendingDestroy.Clear();
			s_pendingScene = null;
			CurrentScene = null;
			Application.QuitRequested = false;
			Time.Restart();
			Random.seed = 0;
		}

		internal static IEnumerable<GameObject> AllObjects() { return s_objects.Where(g => !g.m_destroyed).ToArray(); }

		static IEnumerable<MonoBehaviour> Live()
		{
			return AllObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.m_components.OfType<MonoBehaviour>())
				.Where(b => b && b.enabled && b.m_awoken).ToArray();
		}

		/// Runs one frame: Start, Update, invokes, coroutines, LateUpdate, OnGUI, then destroys what was destroyed and loads a requested scene.
		public static void RunFrame()
		{
			FrameCount++;
			Time.Advance(FrameTime);
			GUIFrame.BeginFrame();
			foreach (var b in Live()) StartIfNeeded(b);
			foreach (var b in Live()) if (b.m_started && b && b.enabled && b.gameObject.activeInHierarchy) Invoke(b, "Update");
			foreach (var s in s_scheduled.Where(s => s.time <= Time.time).ToArray())
			{
				s_scheduled.Remove(s);
				s.action();
			}
			foreach (var b in Live())
			{
				foreach (var co in b.m_coroutines.ToArray()) co.Step();
				b.m_coroutines.RemoveAll(co => co.m_done);
			}
			foreach (var b in Live()) if (b.m_started) Invoke(b, "LateUpdate");
			var gui = Live().Where(b => b.m_started && FindMethod(b.GetType(), "OnGUI") != null).ToList();
			GUIFrame.RunOnGUI(gui.Select(b => b.m_onGUI ?? (b.m_onGUI = () => { if (b && b.enabled) Invoke(b, "OnGUI", null, true); })).ToList());
			GUIFrame.EndFrame();
			foreach (var o in s_pendingDestroy.ToArray()) o.DestroyNow();
			s_pendingDestroy.Clear();
			if (s_pendingScene != null) LoadScene(s_pendingScene);
		}

		static void StartIfNeeded(MonoBehaviour b)
		{
			if (b.m_started) return;
			b.m_started = true;
			var m = FindMethod(b.GetType(), "Start");
			if (m == null) return;
			object r = Call(b, m, null);
			if (r is System.Collections.IEnumerator e) b.StartCoroutine(e);
		}

		/// Calls Awake and OnEnable on a component that has just come alive in an active object.
		internal static void Awaken(Component c)
		{
			if (!(c is Behaviour b) || b.m_awoken) return;
			b.m_awoken = true;
			Invoke(c, "Awake");
			if (b.enabled && c && c.gameObject.activeInHierarchy) Invoke(c, "OnEnable");
		}

		internal static void ActiveChanged(GameObject go, bool nowActive)
		{
			foreach (var c in go.GetComponentsInChildren<Behaviour>(true).ToArray())
			{
				if (!c || (!c.gameObject.activeInHierarchy && nowActive)) continue;
				if (nowActive && !c.m_awoken) { if (!go.m_isAsset) Awaken(c); }
				else if (c.enabled && c.m_awoken) Invoke(c, nowActive ? "OnEnable" : "OnDisable");
				if (!nowActive && c is MonoBehaviour mb) mb.StopAllCoroutines();
			}
		}

		internal static MethodInfo FindMethod(Type type, string name)
		{
			lock (s_methods)
			{
				if (s_methods.TryGetValue((type, name), out var m)) return m;
				for (Type t = type; t != null && m == null; t = t.BaseType)
					m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.Where(x => x.Name == name && x.GetParameters().Length <= 1).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
				return s_methods[(type, name)] = m;
			}
		}

		/// Calls a Unity message (Awake, Update, ...) or a SendMessage target by name; returns whether the object has it.
		internal static bool Invoke(object target, string name, object arg = null, bool rethrow = false)
		{
			var m = FindMethod(target.GetType(), name);
			if (m == null) return false;
			try { Call(target, m, arg); }
			catch (Exception e) { if (rethrow) throw; Debug.LogException(e); }
			return true;
		}

		static object Call(object target, MethodInfo m, object arg)
		{
			try
			{
				object r = m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg });
				if (r is System.Collections.IEnumerator e && m.Name != "Start" && target is MonoBehaviour mb) mb.StartCoroutine(e);
				return r;
			}
			catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
		}

		internal static void Schedule(float time, Action action, MonoBehaviour owner = null, string method = null) { s_scheduled.Add((time, action, owner, method)); }
	}
}
