// Stands in for the Unity engine: Material, plain data (name, colour, main texture).
namespace UnityEngine
{
	public class Material : Object
	{
		/// <summary>A new material, white, without texture. (Unity makes one from a shader; the host has none.)</summary>
		public Material()
		{
			name = string.Empty;
			color = Color.white;
		}

		/// <summary>A copy of source, with its name, colour and texture.</summary>
		public Material(Material source)
		{
			name = source.name;
			color = source.color;
			mainTexture = source.mainTexture;
		}

		public Texture mainTexture { get; set; }
		public Color color { get; set; }
	}
}
