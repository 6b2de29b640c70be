// Stands in for the Unity engine: MeshFilter, the component that holds a GameObject's mesh.
namespace UnityEngine
{
	public sealed class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }
	}
}
