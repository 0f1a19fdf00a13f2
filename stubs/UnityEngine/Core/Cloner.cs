// Stand-in for Unity's serialization as Instantiate uses it: copies the serialized fields of objects, remapping references inside the cloned hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	static class Cloner
	{
		static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>();

		internal static Type FindType(string name)
		{
			lock (s_types)
			{
				if (s_types.TryGetValue(name, out Type t)) return t;
				t = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
					.Select(a => a.GetType(name, false) ?? a.GetType("UnityEngine." + name, false)).FirstOrDefault(x => x != null);
				if (t == null) throw new TypeLoadException("No type named " + name);
				return s_types[name] = t;
			}
		}

		/// The fields that Unity serializes: public or [SerializeField], not static, const or [NonSerialized].
		internal static IEnumerable<FieldInfo> SerializedFields(Type type)
		{
			for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsNotSerialized && !f.IsInitOnly)
						yield return f;
		}

		/// Clones an object; place, when given, sets the clone's transform before it wakes.
		internal static Object Clone(Object original, Transform parent, Action<Transform> place = null)
		{
			if (original is GameObject go) return CloneGameObject(go, parent, place);
			// GetComponent returns the clone's first component of that type, so cloning the second
			// of two same-typed components returns the first one's copy, unlike Unity, which
			// returns the matching copy.
			if (original is Component c) return CloneGameObject(c.gameObject, parent, place).GetComponent(c.GetType());
			var map = new Dictionary<object, object>();
			var copy = (Object)Activator.CreateInstance(original.GetType(), true);
			map[original] = copy;
			CopyFields(original, copy, map);
			copy.name = original.name + "(Clone)";
			PlayerLoop.Invoke(copy, "Awake");
			return copy;
		}

		static GameObject CloneGameObject(GameObject original, Transform parent, Action<Transform> place)
		{
			var map = new Dictionary<object, object>();
			var copy = CreateShell(original, map);
			copy.name = original.name + "(Clone)";
			foreach (var pair in map.ToArray())
				if (pair.Key is Component src) CopyFields(src, pair.Value, map);
			if (parent != null) copy.transform.SetParent(parent, false);
			if (place != null) place(copy.transform);
			var all = map.Values.OfType<GameObject>().ToList();
			foreach (var g in all) { g.m_isAsset = false; PlayerLoop.s_objects.Add(g); }
			foreach (var g in all)
				if (g.activeInHierarchy)
					foreach (var comp in g.m_components.ToArray()) PlayerLoop.Awaken(comp);
			return copy;
		}

		static GameObject CreateShell(GameObject original, Dictionary<object, object> map)
		{
			var g = new GameObject(original.name, true) { tag = original.tag, layer = original.layer };
			g.m_activeSelf = original.m_activeSelf;
			map[original] = g;
			map[original.transform] = g.transform;
			foreach (var c in original.m_components.Skip(1))
			{
				var cc = (Component)Activator.CreateInstance(c.GetType(), true);
				cc.m_gameObject = g;
				g.m_components.Add(cc);
				map[c] = cc;
			}
			foreach (Transform child in original.transform)
				CreateShell(child.gameObject, map).transform.SetParent(g.transform, false);
			return g;
		}

		static void CopyFields(object src, object dst, Dictionary<object, object> map)
		{
			if (src is Transform ts)
			{
				var td = (Transform)dst;
				td.localPosition = ts.localPosition; td.localRotation = ts.localRotation; td.localScale = ts.localScale;
			}
			if (src is Behaviour bs) ((Behaviour)dst).enabled = bs.enabled;
			foreach (var f in SerializedFields(src.GetType()))
				f.SetValue(dst, CopyValue(f.GetValue(src), map));
		}

		static object CopyValue(object v, Dictionary<object, object> map)
		{
			if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum) return v;
			if (v is Object o) return map.TryGetValue(o, out object m) ? m : o;
			if (v is Array arr)
			{
				var copy = Array.CreateInstance(arr.GetType().GetElementType(), arr.Length);
				for (int i = 0; i < arr.Length; i++) copy.SetValue(CopyValue(arr.GetValue(i), map), i);
				return copy;
			}
			if (v is IList list && v.GetType().IsGenericType)
			{
				var copy = (IList)Activator.CreateInstance(v.GetType());
				foreach (var e in list) copy.Add(CopyValue(e, map));
				return copy;
			}
			// An instance of a class that is not marked Serializable is shared by reference with
			// the original here, unlike Unity, which does not copy such a field at all.
			if (v.GetType().IsValueType || !v.GetType().IsSerializable) return v;
			var c = Activator.CreateInstance(v.GetType(), true);
			CopyFields(v, c, map);
			return c;
		}
	}
}
