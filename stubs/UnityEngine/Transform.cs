// Stands in for the Unity engine: Transform, position, rotation and scale in a parent-child hierarchy.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Local values are relative to the parent; world values go through the whole parent chain
	/// (translation, rotation and scale). Enumerating a Transform gives its children (a snapshot,
	/// so children may be destroyed while enumerating).
	/// </summary>
	public class Transform : Component, IEnumerable
	{
		internal Transform m_parent;
		internal readonly List<Transform> m_children = new List<Transform>();
		private Vector3 m_localPosition;
		private Quaternion m_localRotation = Quaternion.identity;
		private Vector3 m_localScale = Vector3.one;

		internal Transform() { }

		/// <summary>
		/// Setting it keeps the world position, rotation and scale (as Unity's parent setter does),
		/// so the local values change. Null makes it a root.
		/// </summary>
		public Transform parent
		{
			get { return m_parent; }
			set { SetParent(value, true); }
		}

		internal void SetParent(Transform newParent, bool worldPositionStays)
		{
			if (ReferenceEquals(newParent, null) || newParent.m_destroyed) newParent = null;
			if (ReferenceEquals(newParent, m_parent)) return;
			for (Transform t = newParent; t != null; t = t.m_parent)
				if (t == this)
				{
					Debug.LogError("A Transform cannot be made a child of itself or of its own children");
					return;
				}
			Vector3 worldPos = position;
			Quaternion worldRot = rotation;
			Vector3 worldScale = lossyScale;
			bool wasActive = m_gameObject.activeInHierarchy;
			if (m_parent != null) m_parent.m_children.Remove(this);
			m_parent = newParent;
			if (newParent != null) newParent.m_children.Add(this);
			if (worldPositionStays)
			{
				if (newParent == null)
				{
					m_localPosition = worldPos;
					m_localRotation = worldRot;
					m_localScale = worldScale;
				}
				else
				{
					m_localPosition = newParent.localToWorldMatrix.InverseAffine().MultiplyPoint3x4(worldPos);
					m_localRotation = Quaternion.Normalize(Quaternion.Inverse(newParent.rotation) * worldRot);
					Vector3 ps = newParent.lossyScale;
					m_localScale = new Vector3(Div(worldScale.x, ps.x), Div(worldScale.y, ps.y), Div(worldScale.z, ps.z));
				}
			}
			if (m_gameObject.activeInHierarchy != wasActive) Scene.SyncHierarchy(m_gameObject);
		}

		private static float Div(float a, float b) { return b == 0f ? a : a / b; }

		/// <summary>The world position. Setting it changes localPosition so that the world position is the one given.</summary>
		public Vector3 position
		{
			get { return m_parent == null ? m_localPosition : m_parent.localToWorldMatrix.MultiplyPoint3x4(m_localPosition); }
			set { m_localPosition = m_parent == null ? value : m_parent.localToWorldMatrix.InverseAffine().MultiplyPoint3x4(value); }
		}

		public Vector3 localPosition
		{
			get { return m_localPosition; }
			set { m_localPosition = value; }
		}

		public Vector3 localScale
		{
			get { return m_localScale; }
			set { m_localScale = value; }
		}

		public Quaternion localRotation
		{
			get { return m_localRotation; }
			set { m_localRotation = value; }
		}

		/// <summary>The world rotation.</summary>
		internal Quaternion rotation
		{
			get { return m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
			set { m_localRotation = m_parent == null ? value : Quaternion.Normalize(Quaternion.Inverse(m_parent.rotation) * value); }
		}

		/// <summary>The world scale, taken axis by axis (exact without rotated, non-uniform parents).</summary>
		internal Vector3 lossyScale
		{
			get { return m_parent == null ? m_localScale : Vector3.ScaleOf(m_parent.lossyScale, m_localScale); }
		}

		/// <summary>From local space to world space, through all parents.</summary>
		internal Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 local = Matrix4x4.TRS(m_localPosition, m_localRotation, m_localScale);
				return m_parent == null ? local : Matrix4x4.Mul(m_parent.localToWorldMatrix, local);
			}
		}

		/// <summary>The world direction of the local z axis.</summary>
		public Vector3 forward
		{
			get { return (rotation * new Vector3(0f, 0f, 1f)).Normalized(); }
		}

		/// <summary>Turns the transform so that forward points at the world position, with up as near to world up (0, 1, 0) as can be.</summary>
		public void LookAt(Vector3 worldPosition)
		{
			Vector3 dir = worldPosition - position;
			if (dir.Magnitude() < 1e-6f) return;
			rotation = Quaternion.LookRotation(dir, new Vector3(0f, 1f, 0f));
		}

		/// <summary>The children, in the order they were attached.</summary>
		public IEnumerator GetEnumerator()
		{
			return m_children.ToArray().GetEnumerator();
		}
	}
}
