// Stands in for the Unity engine: MeshRenderer, the Renderer of a mesh.
namespace UnityEngine
{
	public class MeshRenderer : Renderer { }
}
