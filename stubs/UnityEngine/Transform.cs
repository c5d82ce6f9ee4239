// Stand-in for Unity's Transform (a real hierarchy with local and world pose) and RectTransform.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component
	{
		Vector3 m_Position;
		Quaternion m_Rotation = Quaternion.identity;
		Vector3 m_Scale = Vector3.one;
		[NonSerialized] internal Transform m_Parent;
		[NonSerialized] internal List<Transform> children = new List<Transform>();

		public Vector3 localPosition { get { return m_Position; } set { m_Position = value; } }
		public Quaternion localRotation { get { return m_Rotation; } set { m_Rotation = value; } }
		public Vector3 localScale { get { return m_Scale; } set { m_Scale = value; } }
		public Vector3 localEulerAngles { get { return m_Rotation.eulerAngles; } set { m_Rotation = Quaternion.Euler(value); } }

		public Vector3 position
		{
			get { return m_Parent == null ? m_Position : m_Parent.TransformPoint(m_Position); }
			set { m_Position = m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return m_Parent == null ? m_Rotation : m_Parent.rotation * m_Rotation; }
			set { m_Rotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
		}

		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		/// <summary>
		/// Scales multiply component by component and rotation is ignored; Unity's lossyScale also
		/// accounts for rotated parents.
		/// </summary>
		public Vector3 lossyScale => m_Parent == null ? m_Scale : Vector3.Scale(m_Parent.lossyScale, m_Scale);
		public Vector3 up => rotation * Vector3.up;
		public Vector3 forward => rotation * Vector3.forward;

		public Vector3 TransformPoint(Vector3 p)
		{
			p = m_Position + m_Rotation * Vector3.Scale(m_Scale, p);
			return m_Parent == null ? p : m_Parent.TransformPoint(p);
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			if (m_Parent != null) p = m_Parent.InverseTransformPoint(p);
			p = Quaternion.Inverse(m_Rotation) * (p - m_Position);
			return new Vector3(p.x / m_Scale.x, p.y / m_Scale.y, p.z / m_Scale.z);
		}

		// In the object's own space.
		public void Rotate(Vector3 eulers) { m_Rotation = m_Rotation * Quaternion.Euler(eulers); }
		public void Rotate(Vector3 axis, float angle) { m_Rotation = m_Rotation * Quaternion.AngleAxis(angle, axis); }

		public Transform parent { get { return m_Parent; } set { SetParent(value); } }
		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];

		public void SetParent(Transform parent) { SetParent(parent, true); }

		// Becomes the last child of parent (or the last root); worldPositionStays keeps the world pose.
		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if (ReferenceEquals(parent, m_Parent)) return;
			Vector3 p = position, s = lossyScale;
			Quaternion r = rotation;
			Detach();
			Attach(parent);
			if (!worldPositionStays) return;
			position = p;
			rotation = r;
			Vector3 ps = parent == null ? Vector3.one : parent.lossyScale;
			m_Scale = new Vector3(s.x / ps.x, s.y / ps.y, s.z / ps.z);
		}

		// Its parent's children, or StandIn.Roots for a root.
		IList Siblings => m_Parent != null ? (IList)m_Parent.children : StandIn.Roots;
		object Me => m_Parent != null ? (object)this : gameObject;

		public int GetSiblingIndex() => Siblings.IndexOf(Me);

		// Taken out and put back at index (clamped), so the others keep their order.
		public void SetSiblingIndex(int index)
		{
			var list = Siblings;
			list.Remove(Me);
			list.Insert(Mathf.Clamp(index, 0, list.Count), Me);
		}

		internal void Detach()
		{
			Siblings.Remove(Me);
			m_Parent = null;
		}

		internal void Attach(Transform parent)
		{
			m_Parent = parent;
			Siblings.Add(Me);
		}

		// Takes the place of old (AddComponent<RectTransform> on an object with a plain Transform).
		internal void TakeOver(Transform old)
		{
			m_Position = old.m_Position;
			m_Rotation = old.m_Rotation;
			m_Scale = old.m_Scale;
			m_Parent = old.m_Parent;
			children = old.children;
			foreach (var child in children) child.m_Parent = this;
			if (m_Parent != null) m_Parent.children[m_Parent.children.IndexOf(old)] = this;
		}
	}

	public class RectTransform : Transform
	{
		/// <summary>
		/// A plain value here that never moves the transform, unlike Unity, where setting
		/// anchoredPosition changes localPosition.
		/// </summary>
		public Vector2 anchoredPosition { get; set; }
		public Vector2 offsetMin { get; set; }
	}
}
