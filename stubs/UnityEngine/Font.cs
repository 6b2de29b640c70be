// Stands in for the Unity engine: Font, a font with the material its text is drawn with (plain data here).
namespace UnityEngine
{
	public sealed class Font : Object
	{
		public Font() { name = string.Empty; }

		/// <summary>Settable so that a host can give it a material.</summary>
		public Material material { get; set; }
	}
}
