// Stands in for the Unity engine: TreePrototype, a kind of tree on a terrain (plain data).
namespace UnityEngine
{
	public sealed class TreePrototype
	{
		public GameObject prefab { get; set; }
	}
}
