// Stands in for the Unity engine: GUIStyle, how a GUI element looks (plain data, nothing in it here).
namespace UnityEngine
{
	public sealed class GUIStyle { }
}
