// Part of a stand-in for the Unity engine, not Unity itself: the transform hierarchy (position and
// scale, no rotation) and the UI's RectTransform.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform m_Parent;
		internal readonly List<Transform> m_Children = new List<Transform>();
		[SerializeField] Vector3 m_LocalPosition;
		[SerializeField] Vector3 m_LocalScale = Vector3.one;

		public Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; } }
		public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; } }
		public Vector3 lossyScale { get { return (object)m_Parent == null ? m_LocalScale : Mul(m_Parent.lossyScale, m_LocalScale); } }
		public Vector3 position
		{
			get { return (object)m_Parent == null ? m_LocalPosition : m_Parent.position + Mul(m_Parent.lossyScale, m_LocalPosition); }
			set { m_LocalPosition = (object)m_Parent == null ? value : Div(value - m_Parent.position, m_Parent.lossyScale); }
		}
		public Transform parent { get { return m_Parent; } set { SetParent(value, true); } }

		static Vector3 Mul(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }
		static float Div(float a, float b) { return b == 0f ? 0f : a / b; }
		static Vector3 Div(Vector3 a, Vector3 b) { return new Vector3(Div(a.x, b.x), Div(a.y, b.y), Div(a.z, b.z)); }

		/// <summary>Moves by a world delta (no rotation exists here).</summary>
		public void Translate(Vector3 translation) { position = position + translation; }

		public void SetParent(Transform parent) { SetParent(parent, true); }
		/// <summary>Reparents; with worldPositionStays the world position and scale are kept.</summary>
		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if (ReferenceEquals(parent, m_Parent))
				return;
			for (Transform t = parent; (object)t != null; t = t.m_Parent)
				if (t == this) { Debug.LogError("Cannot make a transform a child of itself or of its children."); return; }
			Vector3 pos = position, scale = lossyScale;
			GameObject oldRoot = m_GameObject.root;
			if ((object)m_Parent != null)
				Engine.RemoveRef(m_Parent.m_Children, this);
			m_Parent = parent;
			if ((object)parent != null)
				parent.m_Children.Add(this);
			else
			{
				m_GameObject.m_Persistent = oldRoot.m_Persistent;
				m_GameObject.m_Asset = oldRoot.m_Asset;
			}
			if (worldPositionStays)
			{
				position = pos;
				m_LocalScale = (object)parent == null ? scale : Div(scale, parent.lossyScale);
			}
			Engine.Refresh(m_GameObject, true);
		}

		/// <summary>Children by index, as Unity enumerates them.</summary>
		public IEnumerator GetEnumerator()
		{
			for (int i = 0; i < m_Children.Count; i++)
				yield return m_Children[i];
		}

		/// <summary>Swaps this Transform for a RectTransform in the same place (a UI object).</summary>
		internal RectTransform ToRectTransform()
		{
			RectTransform r = new RectTransform { m_GameObject = m_GameObject, m_Parent = m_Parent, m_LocalPosition = m_LocalPosition, m_LocalScale = m_LocalScale };
			r.m_Children.AddRange(m_Children);
			foreach (Transform c in m_Children)
				c.m_Parent = r;
			if ((object)m_Parent != null)
				m_Parent.m_Children[m_Parent.m_Children.FindIndex(x => ReferenceEquals(x, this))] = r;
			m_GameObject.m_Components[0] = r;
			m_GameObject.m_Transform = r;
			m_Destroyed = true;
			return r;
		}
	}

	public sealed class RectTransform : Transform
	{
		[SerializeField] Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
		[SerializeField] Vector2 m_SizeDelta = new Vector2(100f, 100f);

		/// <summary>The position against the parent's pivot (anchors sit there): localPosition's x and y.</summary>
		public Vector2 anchoredPosition { get { return localPosition; } set { localPosition = new Vector3(value.x, value.y, localPosition.z); } }
		public Vector2 pivot { get { return m_Pivot; } set { m_Pivot = value; } }
		public Vector2 sizeDelta { get { return m_SizeDelta; } set { m_SizeDelta = value; } }
		/// <summary>The rectangle in local space, placed around the pivot.</summary>
		public Rect rect { get { return new Rect(-m_Pivot.x * m_SizeDelta.x, -m_Pivot.y * m_SizeDelta.y, m_SizeDelta.x, m_SizeDelta.y); } }
	}
}
