// Stands in for the Unity engine: TextureFormat, the pixel formats the game names (Unity's numbers).
namespace UnityEngine
{
	public enum TextureFormat
	{
		RGB24 = 3,
	}
}
