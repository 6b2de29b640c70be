// Stands in for the Unity engine: TerrainCollider, the surface of a TerrainData that Physics.Raycast
// hits, standing at its GameObject's position.
namespace UnityEngine
{
	public sealed class TerrainCollider : Collider
	{
		public TerrainData terrainData { get; set; }
	}
}
