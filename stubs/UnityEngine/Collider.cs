// Stands in for the Unity engine: Collider, the base of the shapes Physics.Raycast can hit.
namespace UnityEngine
{
	public class Collider : Component { }
}
