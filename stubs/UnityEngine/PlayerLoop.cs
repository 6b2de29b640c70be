// Stands in for the Unity engine: the host's own hook, not a Unity API. A host (a program or a
// test that plays the engine's part) calls PlayerLoop.RunFrame() once per frame.
namespace UnityEngine
{
	public static class PlayerLoop
	{
		/// <summary>
		/// Runs one frame, Time.time moved on by Time.deltaTime, on every behaviour of every GameObject
		/// active in the hierarchy: Start for those that have not started (only enabled ones), then
		/// Update, one step of every coroutine, LateUpdate and OnGUI; then the Destroy calls made so
		/// far take effect, and the buttons pressed or released this frame
		/// (Input.SetMouseButtonDown/Up) are cleared. A behaviour that is disabled, deactivated or
		/// destroyed during the frame gets no further calls in it; one that appears during the frame
		/// starts in the next. Exceptions in these methods are logged (Debug.LogException) and the
		/// frame goes on, as in Unity.
		/// </summary>
		public static void RunFrame()
		{
			Scene.RunFrame();
		}
	}
}
