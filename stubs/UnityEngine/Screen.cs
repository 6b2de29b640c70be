// Stands in for the Unity engine: Screen, the size of the game's window in pixels, which the host sets.
namespace UnityEngine
{
	public sealed class Screen
	{
		private Screen() { }

		/// <summary>Width in pixels (1024 until the host sets it).</summary>
		public static int width { get; set; } = 1024;

		/// <summary>Height in pixels (768 until the host sets it).</summary>
		public static int height { get; set; } = 768;
	}
}
