// Stands in for the Unity engine: TreeInstance, plain data for one tree on a terrain.
namespace UnityEngine
{
	public struct TreeInstance
	{
		public Vector3 position;
		public float widthScale;
		public float heightScale;
		public Color32 color;
		public Color32 lightmapColor;
		public int prototypeIndex;
	}
}
