// Stand-in for Unity's Transform and RectTransform: a parent/child hierarchy with local and world position, rotation and scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum Space { World = 0, Self = 1 }

	public class Transform : Component, IEnumerable
	{
		internal Transform m_parent;
		internal List<Transform> m_children = new List<Transform>();
		Vector3 m_localPosition;
		Quaternion m_localRotation = Quaternion.identity;
		Vector3 m_localScale = Vector3.one;

		protected internal Transform() { }

		public Vector3 localPosition { get { return m_localPosition; } set { m_localPosition = value; } }
		public Quaternion localRotation { get { return m_localRotation; } set { m_localRotation = value; } }
		public Vector3 localScale { get { return m_localScale; } set { m_localScale = value; } }
		public Vector3 localEulerAngles { get { return m_localRotation.eulerAngles; } set { m_localRotation = Quaternion.Euler(value); } }

		public Vector3 position
		{
			get { return m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition); }
			set { m_localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
			set { m_localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
		}

		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 lossyScale { get { return m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale); } }
		public Vector3 right { get { return rotation * Vector3.right; } }
		public Vector3 up { get { return rotation * Vector3.up; } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 q = m_localPosition + m_localRotation * Vector3.Scale(m_localScale, p);
			return m_parent == null ? q : m_parent.TransformPoint(q);
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			if (m_parent != null)
			{
				p = m_parent.InverseTransformPoint(p);
			}
			return Divide(Quaternion.Inverse(m_localRotation) * (p - m_localPosition), m_localScale);
		}

		public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
		public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }

		public void Rotate(Vector3 eulerAngles) { Rotate(eulerAngles, Space.Self); }

		public void Rotate(Vector3 eulerAngles, Space relativeTo)
		{
			if (relativeTo == Space.Self) m_localRotation = m_localRotation * Quaternion.Euler(eulerAngles);
			else rotation = Quaternion.Euler(eulerAngles) * rotation;
		}

		public void LookAt(Transform target) { LookAt(target.position, Vector3.up); }
		public void LookAt(Vector3 worldPosition, Vector3 worldUp) { rotation = Quaternion.LookRotation(worldPosition - position, worldUp); }

		public Transform parent { get { return m_parent; } set { SetParent(value, true); } }

		public Transform root
		{
			get
			{
				Transform t = this;
				while (t.m_parent != null) t = t.m_parent;
				return t;
			}
		}

		public void SetParent(Transform parent) { SetParent(parent, true); }
		public void SetParent(Transform parent, bool worldPositionStays) { SetParent(parent, worldPositionStays, true); }

		/// <summary>Moves this under <paramref name="parent"/> as its last child, keeping the world pose if asked;
		/// the objects' active state follows (Awake/OnEnable/OnDisable) unless <paramref name="refresh"/> is off.</summary>
		internal void SetParent(Transform parent, bool worldPositionStays, bool refresh)
		{
			if (parent == m_parent || parent != null && parent.IsUnder(this))
			{
				return;
			}
			Vector3 p = position, s = lossyScale;
			Quaternion r = rotation;
			if (m_parent != null) m_parent.m_children.Remove(this);
			m_parent = parent;
			if (parent != null) parent.m_children.Add(this);
			if (worldPositionStays)
			{
				position = p;
				rotation = r;
				m_localScale = parent == null ? s : Divide(s, parent.lossyScale);
			}
			if (refresh) gameObject.RefreshTree();
		}

		bool IsUnder(Transform t)
		{
			for (Transform x = this; x != null; x = x.m_parent)
			{
				if (x == (object)t) return true;
			}
			return false;
		}

		public int childCount { get { return m_children.Count; } }
		/// <summary>
		/// An out-of-range index throws the List's ArgumentOutOfRangeException in this stub, where
		/// Unity throws a UnityException.
		/// </summary>
		public Transform GetChild(int index) { return m_children[index]; }

		/// <summary>A child by name, or a descendant by a "a/b" path; inactive ones too.</summary>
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

		/// <summary>
		/// A root transform always reports index 0 here, and SetSiblingIndex leaves it unchanged,
		/// whereas Unity keeps an order among a scene's root objects too.
		/// </summary>
		public int GetSiblingIndex() { return m_parent != null ? m_parent.m_children.IndexOf(this) : 0; }
		public void SetAsFirstSibling() { SetSiblingIndex(0); }
		public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

		public void SetSiblingIndex(int index)
		{
			if (m_parent != null)
			{
				List<Transform> list = m_parent.m_children;
				list.Remove(this);
				list.Insert(Mathf.Clamp(index, 0, list.Count), this);
			}
		}

		/// <summary>Walks the children by index as Unity's enumerator does, so changes while enumerating show.</summary>
		public IEnumerator GetEnumerator()
		{
			for (int i = 0; i < m_children.Count; i++) yield return m_children[i];
		}

		/// <summary>For Instantiate: the copy takes the source's local pose and goes under <paramref name="parent"/>.</summary>
		internal virtual void CopyLocal(Transform source, Transform parent)
		{
			m_localPosition = source.m_localPosition;
			m_localRotation = source.m_localRotation;
			m_localScale = source.m_localScale;
			m_parent = parent;
			if (parent != null) parent.m_children.Add(this);
		}

		/// <summary>Hands this transform's place in the hierarchy over to <paramref name="other"/> (a RectTransform replacing it).</summary>
		internal void MoveTo(Transform other)
		{
			other.CopyLocal(this, null);
			other.m_parent = m_parent;
			if (m_parent != null) m_parent.m_children[m_parent.m_children.IndexOf(this)] = other;
			other.m_children = m_children;
			foreach (Transform c in m_children) c.m_parent = other;
			m_children = new List<Transform>();
			m_parent = null;
		}

		static Vector3 Divide(Vector3 a, Vector3 b)
		{
			return new Vector3(b.x != 0f ? a.x / b.x : 0f, b.y != 0f ? a.y / b.y : 0f, b.z != 0f ? a.z / b.z : 0f);
		}
	}

	/// <summary>A UI transform: anchoredPosition is the local x/y, sizeDelta the size; anchors and pivot are not modelled.</summary>
	public sealed class RectTransform : Transform
	{
		public enum Axis { Horizontal = 0, Vertical = 1 }

		Vector2 m_sizeDelta = new Vector2(100f, 100f);

		internal RectTransform() { }

		public Vector2 anchoredPosition
		{
			get { return new Vector2(localPosition.x, localPosition.y); }
			set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
		}

		public Vector2 sizeDelta { get { return m_sizeDelta; } set { m_sizeDelta = value; } }
		public Rect rect { get { return new Rect(-m_sizeDelta.x * 0.5f, -m_sizeDelta.y * 0.5f, m_sizeDelta.x, m_sizeDelta.y); } }

		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			if (axis == Axis.Horizontal) m_sizeDelta.x = size; else m_sizeDelta.y = size;
		}

		internal override void CopyLocal(Transform source, Transform parent)
		{
			base.CopyLocal(source, parent);
			if (source is RectTransform) m_sizeDelta = ((RectTransform)source).m_sizeDelta;
		}
	}
}
