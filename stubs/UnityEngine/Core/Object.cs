// Stand-in for Unity's object model (UnityEngine.Object, GameObject, Component, Behaviour, MonoBehaviour, ScriptableObject): lifetime, lookup and cloning.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public class Object
	{
		static int s_nextId = 1;
		readonly int m_id = s_nextId++;
		internal bool m_destroyed;
		internal bool m_pendingDestroy;

		public virtual string name { get; set; }

		public int GetInstanceID() { return m_id; }
		public override int GetHashCode() { return m_id; }
		public override bool Equals(object other) { return ReferenceEquals(this, other) || (other == null && m_destroyed); }
		public override string ToString() { return name + " (" + GetType().Name + ")"; }

		public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.m_destroyed; }
		public static bool operator ==(Object a, Object b)
		{
			bool aNull = !a, bNull = !b;
			if (aNull || bNull) return aNull && bNull;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static void Destroy(Object obj) { Destroy(obj, 0); }
		public static void Destroy(Object obj, float t)
		{
			if (!obj) return;
			if (t > 0) PlayerLoop.Schedule(Time.time + t, () => Destroy(obj));
			else obj.m_pendingDestroy = true;
			if (t <= 0) PlayerLoop.s_pendingDestroy.Add(obj);
		}
		public static void DestroyObject(Object obj) { Destroy(obj); }
		public static void DestroyObject(Object obj, float t) { Destroy(obj, t); }
		public static void DestroyImmediate(Object obj) { if (obj) obj.DestroyNow(); }
		/// <summary>
		/// A plain Object or ScriptableObject is only marked destroyed, with no OnDisable or
		/// OnDestroy call, unlike Unity, which calls both on a ScriptableObject.
		/// </summary>
		internal virtual void DestroyNow() { m_destroyed = true; }

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null) go.transform.root.gameObject.m_keepOnLoad = true;
		}

		public static Object Instantiate(Object original) { return Cloner.Clone(original, null); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Cloner.Clone(original, null, t => { t.position = position; t.rotation = rotation; }); }
		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Cloner.Clone(original, parent); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Instantiate((Object)original, position, rotation); }

		public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static Object[] FindObjectsOfType(Type type)
		{
			if (type == typeof(GameObject)) return PlayerLoop.AllObjects().Where(g => g.activeInHierarchy).ToArray();
			// Only components on active scene objects are searched, so asking for a
			// ScriptableObject type finds nothing here, unlike Unity, which also returns loaded
			// ScriptableObject instances.
			return PlayerLoop.AllObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.m_components).Where(c => type.IsInstanceOfType(c) && c).ToArray();
		}
		public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }
	}

	public class ScriptableObject : Object
	{
		public static ScriptableObject CreateInstance(Type type)
		{
			var so = (ScriptableObject)Activator.CreateInstance(type, true);
			so.name = "";
			PlayerLoop.Invoke(so, "Awake");
			PlayerLoop.Invoke(so, "OnEnable");
			return so;
		}
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
	}

	public class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal bool m_activeSelf = true;
		internal bool m_keepOnLoad;
		internal bool m_isAsset;

		public GameObject() : this("New Game Object") {}
		public GameObject(string name) : this(name, false) {}
		public GameObject(string name, params Type[] components) : this(name, false)
		{
			foreach (var t in components) AddComponent(t);
		}
		internal GameObject(string name, bool isAsset)
		{
			this.name = name;
			m_isAsset = isAsset || PlayerLoop.s_buildingAsset;
			AddComponent<Transform>();
			if (!m_isAsset) PlayerLoop.s_objects.Add(this);
		}

		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }
		public GameObject gameObject { get { return this; } }
		public Transform transform { get { return (Transform)m_components[0]; } }
		public bool activeSelf { get { return m_activeSelf; } }
		public bool activeInHierarchy { get { return m_activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
		public bool active { get { return activeInHierarchy; } set { SetActive(value); } }
		public bool CompareTag(string t) { return tag == t; }

		public void SetActive(bool value)
		{
			if (m_activeSelf == value) return;
			bool was = activeInHierarchy;
			m_activeSelf = value;
			if (was != activeInHierarchy) PlayerLoop.ActiveChanged(this, !was);
		}

		public Component AddComponent(Type type)
		{
			var c = (Component)Activator.CreateInstance(type, true);
			c.m_gameObject = this;
			m_components.Add(c);
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
			if (!m_isAsset && activeInHierarchy) PlayerLoop.Awaken(c);
			return c;
		}
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(string className) { return AddComponent(Cloner.FindType(className)); }

		public Component GetComponent(Type type) { return m_components.FirstOrDefault(c => type.IsInstanceOfType(c) && c); }
		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(string type) { return m_components.FirstOrDefault(c => c.GetType().Name == type && c); }
		public Component[] GetComponents(Type type) { return m_components.Where(c => type.IsInstanceOfType(c) && c).ToArray(); }
		public T[] GetComponents<T>() { return GetComponents(typeof(T)).Cast<T>().ToArray(); }
		public Component GetComponentInChildren(Type type) { return GetComponentsInChildren(type, false).FirstOrDefault(); }
		public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T)); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			var list = new List<Component>();
			Collect(this, type, includeInactive, list);
			return list.ToArray();
		}
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }
		static void Collect(GameObject g, Type type, bool includeInactive, List<Component> list)
		{
			if (!includeInactive && !g.activeInHierarchy) return;
			list.AddRange(g.GetComponents(type));
			foreach (Transform child in g.transform) Collect(child.gameObject, type, includeInactive, list);
		}

		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Light light { get { return GetComponent<Light>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }

		public void SendMessage(string method, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			bool found = false;
			foreach (var c in m_components.OfType<MonoBehaviour>().ToArray())
				found |= PlayerLoop.Invoke(c, method, value);
			if (!found && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + method + " has no receiver!");
		}
		public void SendMessage(string method, SendMessageOptions options) { SendMessage(method, null, options); }
		public void BroadcastMessage(string method, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			// options is ignored, so a message nobody handles logs no error here, unlike Unity,
			// which logs one under RequireReceiver.
			foreach (var c in GetComponentsInChildren<MonoBehaviour>())
				PlayerLoop.Invoke(c, method, value);
		}
		public void BroadcastMessage(string method, SendMessageOptions options) { BroadcastMessage(method, null, options); }

		public static GameObject Find(string name)
		{
			if (name.Contains('/'))
			{
				string[] parts = name.Trim('/').Split(new[] { '/' }, 2);
				var root = PlayerLoop.AllObjects().FirstOrDefault(g => g.transform.parent == null && g.name == parts[0] && g.activeInHierarchy);
				var t = root == null ? null : root.transform.Find(parts[1]);
				return t != null && t.gameObject.activeInHierarchy ? t.gameObject : null;
			}
			return PlayerLoop.AllObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
		}
		/// <summary>
		/// No tags are defined in this stub, so a tag that does not exist gives null, unlike Unity,
		/// which throws for an undefined tag.
		/// </summary>
		public static GameObject FindWithTag(string tag) { return PlayerLoop.AllObjects().FirstOrDefault(g => g.tag == tag && g.activeInHierarchy); }
		public static GameObject FindGameObjectWithTag(string tag) { return FindWithTag(tag); }

		internal override void DestroyNow()
		{
			if (m_destroyed) return;
			foreach (Transform child in transform.Cast<Transform>().ToArray()) child.gameObject.DestroyNow();
			bool wasActive = activeInHierarchy;
			foreach (var c in m_components.ToArray())
			{
				if (wasActive && c is Behaviour b && b.enabled) PlayerLoop.Invoke(c, "OnDisable");
				if (wasActive) PlayerLoop.Invoke(c, "OnDestroy");
				c.m_destroyed = true;
			}
			transform.SetParent(null);
			PlayerLoop.s_objects.Remove(this);
			m_destroyed = true;
		}
	}

	public class Component : Object
	{
		internal GameObject m_gameObject;
		public GameObject gameObject { get { return m_gameObject; } }
		public Transform transform { get { return m_gameObject.transform; } }
		public override string name { get { return m_gameObject.name; } set { m_gameObject.name = value; } }
		public string tag { get { return m_gameObject.tag; } set { m_gameObject.tag = value; } }
		public bool CompareTag(string t) { return m_gameObject.tag == t; }

		public Component GetComponent(Type type) { return m_gameObject.GetComponent(type); }
		public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
		public Component GetComponent(string type) { return m_gameObject.GetComponent(type); }
		public Component[] GetComponents(Type type) { return m_gameObject.GetComponents(type); }
		public T[] GetComponents<T>() { return m_gameObject.GetComponents<T>(); }
		public Component GetComponentInChildren(Type type) { return m_gameObject.GetComponentInChildren(type); }
		public T GetComponentInChildren<T>() { return m_gameObject.GetComponentInChildren<T>(); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return m_gameObject.GetComponentsInChildren(type, includeInactive); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return m_gameObject.GetComponentsInChildren<T>(includeInactive); }

		public Renderer renderer { get { return m_gameObject.renderer; } }
		public Collider collider { get { return m_gameObject.collider; } }
		public AudioSource audio { get { return m_gameObject.audio; } }
		public Camera camera { get { return m_gameObject.camera; } }
		public Light light { get { return m_gameObject.light; } }
		public Animation animation { get { return m_gameObject.animation; } }
		public ParticleSystem particleSystem { get { return m_gameObject.particleSystem; } }

		public void SendMessage(string method, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { m_gameObject.SendMessage(method, value, options); }
		public void SendMessage(string method, SendMessageOptions options) { m_gameObject.SendMessage(method, null, options); }
		public void BroadcastMessage(string method, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { m_gameObject.BroadcastMessage(method, value, options); }
		public void BroadcastMessage(string method, SendMessageOptions options) { m_gameObject.BroadcastMessage(method, null, options); }

		internal override void DestroyNow()
		{
			if (m_destroyed) return;
			// Destroying a Transform destroys its whole GameObject here, unlike Unity, which
			// refuses to destroy a Transform and logs an error.
			if (this is Transform) { m_gameObject.DestroyNow(); return; }
			if (m_gameObject.activeInHierarchy)
			{
				if (this is Behaviour b && b.enabled) PlayerLoop.Invoke(this, "OnDisable");
				PlayerLoop.Invoke(this, "OnDestroy");
			}
			m_gameObject.m_components.Remove(this);
			m_destroyed = true;
		}
	}

	public class Behaviour : Component
	{
		bool m_enabled = true;
		internal bool m_awoken, m_started;
		public bool enabled
		{
			get { return m_enabled; }
			set
			{
				if (m_enabled == value) return;
				m_enabled = value;
				if (m_awoken && gameObject.activeInHierarchy) PlayerLoop.Invoke(this, value ? "OnEnable" : "OnDisable");
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal readonly List<Coroutine> m_coroutines = new List<Coroutine>();
		internal Action m_onGUI;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			var co = new Coroutine(this, routine);
			m_coroutines.Add(co);
			co.Step();
			return co;
		}
		public Coroutine StartCoroutine(string methodName, object value = null)
		{
			var m = PlayerLoop.FindMethod(GetType(), methodName);
			var co = StartCoroutine((IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value }));
			co.m_method = methodName;
			return co;
		}
		public void StopCoroutine(Coroutine co) { if (co != null) co.m_done = true; }
		public void StopCoroutine(IEnumerator routine) { foreach (var co in m_coroutines) if (co.m_stack.Contains(routine)) co.m_done = true; }
		public void StopCoroutine(string methodName) { foreach (var co in m_coroutines) if (co.m_method == methodName) co.m_done = true; }
		public void StopAllCoroutines() { foreach (var co in m_coroutines) co.m_done = true; }

		public void Invoke(string methodName, float time) { PlayerLoop.Schedule(Time.time + time, () => { if (this) PlayerLoop.Invoke(this, methodName); }, this, methodName); }
	}

	public class YieldInstruction {}
	public class WaitForSeconds : YieldInstruction
	{
		internal float m_seconds;
		public WaitForSeconds(float seconds) { m_seconds = seconds; }
	}

	/// A running coroutine: a stack of nested enumerators stepped once a frame by the player loop.
	public class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour m_owner;
		internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
		internal string m_method;
		internal bool m_done;
		float m_waitUntil;
		Func<bool> m_waitFor;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			m_owner = owner;
			m_stack.Push(routine);
		}

		internal void Step()
		{
			if (m_done) return;
			if (Time.time < m_waitUntil || (m_waitFor != null && !m_waitFor())) return;
			m_waitFor = null;
			while (m_stack.Count > 0)
			{
				IEnumerator top = m_stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); m_done = true; return; }
				if (!more) { m_stack.Pop(); continue; }
				object cur = top.Current;
				if (cur is IEnumerator nested) { m_stack.Push(nested); continue; }
				if (cur is WaitForSeconds w) m_waitUntil = Time.time + w.m_seconds;
				else if (cur is Coroutine other) m_waitFor = () => other.m_done;
				else if (cur is WWW www) m_waitFor = () => www.isDone;
				return;
			}
			m_done = true;
		}
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class RequireComponent : Attribute
	{
		public Type m_Type0;
		/// <summary>
		/// Takes one type only; Unity's RequireComponent also has constructors for two and three
		/// types.
		/// </summary>
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public class ContextMenu : Attribute { public ContextMenu(string itemName) {} }
	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute {}
	[AttributeUsage(AttributeTargets.Field)]
	public class TextAreaAttribute : Attribute { public TextAreaAttribute() {} public TextAreaAttribute(int minLines, int maxLines) {} }
}
