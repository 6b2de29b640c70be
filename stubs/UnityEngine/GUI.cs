// Stands in for the Unity engine: GUI, immediate-mode windows and labels (nothing is drawn).
namespace UnityEngine
{
	public class GUI
	{
		public delegate void WindowFunction(int id);

		/// <summary>Calls func(id) at once, for the window's contents, and returns clientRect unchanged.</summary>
		public static Rect Window(int id, Rect clientRect, WindowFunction func, string text, GUIStyle style)
		{
			if (func != null) func(id);
			return clientRect;
		}

		/// <summary>Does nothing here.</summary>
		public static void BringWindowToFront(int windowID) { }

		/// <summary>Draws nothing.</summary>
		public static void Label(Rect position, string text) { }
	}
}
