// Stands in for the Unity engine: GUISkin, a set of GUI styles (plain data, nothing in it here).
namespace UnityEngine
{
	public sealed class GUISkin : ScriptableObject { }
}
