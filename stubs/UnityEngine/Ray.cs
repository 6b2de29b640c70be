// Stands in for the Unity engine: Ray, an origin and a direction of length 1.
namespace UnityEngine
{
	public struct Ray
	{
		private Vector3 m_origin;
		private Vector3 m_direction;

		/// <summary>The direction is normalised.</summary>
		public Ray(Vector3 origin, Vector3 direction)
		{
			m_origin = origin;
			m_direction = direction.Normalized();
		}

		public Vector3 origin { get { return m_origin; } }
		public Vector3 direction { get { return m_direction; } }

		public override string ToString()
		{
			return "Origin: " + m_origin + ", Dir: " + m_direction;
		}
	}
}
