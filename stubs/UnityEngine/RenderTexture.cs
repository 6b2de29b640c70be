// Stands in for the Unity engine: RenderTexture, a texture a camera renders to (here it holds no pixels).
namespace UnityEngine
{
	public class RenderTexture : Texture
	{
		private readonly int m_width, m_height;

		private RenderTexture(int width, int height)
		{
			m_width = width;
			m_height = height;
			name = string.Empty;
		}

		public override int width { get { return m_width; } }
		public override int height { get { return m_height; } }

		/// <summary>The render texture that Texture2D.ReadPixels reads; null means the screen.</summary>
		public static RenderTexture active { get; set; }

		public static RenderTexture GetTemporary(int width, int height)
		{
			return new RenderTexture(width, height);
		}

		public static void ReleaseTemporary(RenderTexture temp) { }
	}
}
