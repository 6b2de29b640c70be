// Stands in for the Unity engine: Input, the mouse and keyboard state that the host sets between frames.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// The host sets the state: mousePosition and SetKey stay until changed; SetMouseButtonDown and
	/// SetMouseButtonUp mean "this frame" and PlayerLoop.RunFrame clears them at the end of the frame.
	/// </summary>
	public sealed class Input
	{
		private static readonly HashSet<int> buttonsDown = new HashSet<int>();
		private static readonly HashSet<int> buttonsUp = new HashSet<int>();
		private static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();

		private Input() { }

		/// <summary>The mouse in pixels, x from the left, y from the bottom of the screen. The host sets it.</summary>
		public static Vector3 mousePosition { get; set; }

		/// <summary>True in the frame the button (0 left, 1 right, 2 middle) was pressed.</summary>
		public static bool GetMouseButtonDown(int button) { return buttonsDown.Contains(button); }

		/// <summary>True in the frame the button was released.</summary>
		public static bool GetMouseButtonUp(int button) { return buttonsUp.Contains(button); }

		/// <summary>True while the key is held.</summary>
		public static bool GetKey(KeyCode key) { return keys.Contains(key); }

		/// <summary>For the host: the button was pressed for the coming frame (false takes it back).</summary>
		public static void SetMouseButtonDown(int button, bool down)
		{
			if (down) buttonsDown.Add(button); else buttonsDown.Remove(button);
		}

		/// <summary>For the host: the button was released for the coming frame (false takes it back).</summary>
		public static void SetMouseButtonUp(int button, bool up)
		{
			if (up) buttonsUp.Add(button); else buttonsUp.Remove(button);
		}

		/// <summary>For the host: the key is held (true) until released (false).</summary>
		public static void SetKey(KeyCode key, bool held)
		{
			if (held) keys.Add(key); else keys.Remove(key);
		}

		internal static void EndFrame()
		{
			buttonsDown.Clear();
			buttonsUp.Clear();
		}
	}
}
