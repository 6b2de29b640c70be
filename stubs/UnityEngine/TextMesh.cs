// Stands in for the Unity engine: TextMesh, text shown in the scene (plain data here).
namespace UnityEngine
{
	public sealed class TextMesh : Component
	{
		public string text { get; set; }
		/// <summary>Settable so that a host can give it a font.</summary>
		public Font font { get; set; }
	}
}
