// Stands in for the Unity engine: Bounds, an axis-aligned box given by its centre and size.
namespace UnityEngine
{
	public struct Bounds
	{
		private Vector3 m_center;
		private Vector3 m_size;

		public Bounds(Vector3 center, Vector3 size) { m_center = center; m_size = size; }

		public Vector3 center { get { return m_center; } }
		public Vector3 size { get { return m_size; } }

		internal Vector3 min { get { return m_center - 0.5f * m_size; } }
		internal Vector3 max { get { return m_center + 0.5f * m_size; } }

		internal static Bounds FromMinMax(Vector3 min, Vector3 max)
		{
			return new Bounds(0.5f * (min + max), max - min);
		}

		public override string ToString()
		{
			return "Center: " + m_center + ", Extents: " + (0.5f * m_size);
		}
	}
}
