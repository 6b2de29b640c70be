// Stands in for the Unity engine: KeyCode, the keys the game asks about (Unity's numbers).
namespace UnityEngine
{
	public enum KeyCode
	{
		RightShift = 303,
		LeftShift = 304,
		RightAlt = 307,
		LeftAlt = 308,
	}
}
