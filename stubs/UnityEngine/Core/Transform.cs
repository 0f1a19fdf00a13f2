// Stand-in for Unity's Transform (UnityEngine): parent/children hierarchy with local and world position, rotation and scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		Transform m_parent;
		internal readonly List<Transform> m_children = new List<Transform>();
		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;

		public Transform parent { get { return m_parent; } set { SetParent(value); } }
		public void SetParent(Transform p) { SetParent(p, true); }
		public void SetParent(Transform p, bool worldPositionStays)
		{
			// No check stops a parent that is this transform or one of its descendants, unlike
			// Unity, which refuses such a parent and logs an error.
			if (m_parent == p) return;
			Vector3 pos = position; Quaternion rot = rotation;
			bool wasActive = gameObject.activeInHierarchy;
			if (m_parent != null) m_parent.m_children.Remove(this);
			m_parent = p;
			if (p != null) p.m_children.Add(this);
			// Only position and rotation are carried over, so localScale stays as it was, unlike
			// Unity, where worldPositionStays also adjusts the local scale to keep the world
			// scale.
			if (worldPositionStays) { position = pos; rotation = rot; }
			if (wasActive != gameObject.activeInHierarchy) PlayerLoop.ActiveChanged(gameObject, !wasActive);
		}
		public Transform root { get { return m_parent == null ? this : m_parent.root; } }
		public int childCount { get { return m_children.Count; } }
		public Transform GetChild(int index) { return m_children[index]; }
		public IEnumerator GetEnumerator() { return m_children.ToArray().GetEnumerator(); }

		/// Finds a child by name, or a path of names separated by '/'.
		public Transform Find(string name)
		{
			Transform t = this;
			foreach (string part in name.Split('/'))
			{
				t = t.m_children.Find(c => c.name == part);
				if (t == null) return null;
			}
			return t;
		}
		public Transform FindChild(string name) { return Find(name); }

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 local = Matrix4x4.TRS(localPosition, localRotation, localScale);
				return m_parent == null ? local : m_parent.localToWorldMatrix * local;
			}
		}
		public Vector3 position
		{
			get { return m_parent == null ? localPosition : m_parent.TransformPoint(localPosition); }
			set { localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
		}
		public Quaternion rotation
		{
			get { return m_parent == null ? localRotation : m_parent.rotation * localRotation; }
			set { localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
		}
		public Vector3 forward { get { return rotation * Vector3.forward; } }
		public Vector3 right { get { return rotation * Vector3.right; } }
		public Vector3 up { get { return rotation * Vector3.up; } }

		public Vector3 TransformPoint(Vector3 p) { return localToWorldMatrix.MultiplyPoint3x4(p); }
		public Vector3 InverseTransformPoint(Vector3 p) { return localToWorldMatrix.inverse.MultiplyPoint3x4(p); }

		public void Translate(Vector3 translation) { position += rotation * translation; }
		public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z)); }
		public void Rotate(Vector3 eulers) { localRotation = localRotation * Quaternion.Euler(eulers); }
		public void LookAt(Transform target) { LookAt(target.position); }
		public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }
		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 dir = worldPosition - position;
			if (dir.sqrMagnitude > 0) rotation = Quaternion.LookRotation(dir, worldUp);
		}
	}
}
