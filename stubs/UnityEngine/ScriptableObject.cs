// Stands in for the Unity engine: ScriptableObject, the base of data assets.
namespace UnityEngine
{
	public class ScriptableObject : Object { }
}
