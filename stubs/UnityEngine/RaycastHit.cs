// Stands in for the Unity engine: RaycastHit, what Physics.Raycast found.
namespace UnityEngine
{
	public struct RaycastHit
	{
		/// <summary>The world point where the ray met the collider.</summary>
		public Vector3 point { get; internal set; }
		/// <summary>The distance along the ray from its origin to point.</summary>
		public float distance { get; internal set; }
		/// <summary>The collider that was hit.</summary>
		public Collider collider { get; internal set; }
	}
}
