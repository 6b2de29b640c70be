// Stands in for the Unity engine: Terrain, the component that shows a TerrainData (it draws nothing).
namespace UnityEngine
{
	public sealed class Terrain : Behaviour
	{
		public TerrainData terrainData { get; set; }
	}
}
