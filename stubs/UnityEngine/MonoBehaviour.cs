// Stands in for the Unity engine: MonoBehaviour, the base of the game's scripts, with coroutines.
using System.Collections;

namespace UnityEngine
{
	/// <summary>
	/// The engine calls these methods of a subclass by name (private or public, no parameters):
	/// Awake, OnEnable, Start, Update, LateUpdate, OnGUI, OnDisable, OnDestroy.
	/// </summary>
	public class MonoBehaviour : Behaviour
	{
		/// <summary>
		/// Runs the routine to its first yield at once, then one step a frame in PlayerLoop.RunFrame
		/// (after Update). A yielded IEnumerator runs nested and a yielded Coroutine is waited for;
		/// anything else waits one frame. The routine stops when the GameObject is deactivated or
		/// destroyed; an exception in it is logged and stops it. On an inactive GameObject it logs
		/// an error and returns null, as Unity does.
		/// </summary>
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return Scene.StartCoroutine(this, routine);
		}
	}
}
