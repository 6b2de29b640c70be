// Stands in for the Unity engine: BoxCollider, a box that Physics.Raycast hits.
namespace UnityEngine
{
	/// <summary>A box with its centre and size in the GameObject's local space (size (1, 1, 1) until set).</summary>
	public sealed class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
	}
}
