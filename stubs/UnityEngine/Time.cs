// Stands in for the Unity engine: Time, the game clock. PlayerLoop.RunFrame advances it by a fixed
// step at the start of each frame.
namespace UnityEngine
{
	public static class Time
	{
		/// <summary>The fixed length of a frame, in seconds.</summary>
		public static float deltaTime { get { return 0.5f; } }

		/// <summary>The time at the start of this frame: the frames run so far times deltaTime.</summary>
		public static float time { get { return Scene.frame * deltaTime; } }
	}
}
