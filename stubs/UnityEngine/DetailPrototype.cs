// Stands in for the Unity engine: DetailPrototype, a kind of terrain detail (plain data).
namespace UnityEngine
{
	/// <summary>A detail is either a mesh prototype or a texture; both are settable for the host.</summary>
	public sealed class DetailPrototype
	{
		public GameObject prototype { get; set; }
		public Texture2D prototypeTexture { get; set; }
	}
}
