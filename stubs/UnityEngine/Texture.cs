// Stands in for the Unity engine: Texture, the base of images, with a size in pixels.
namespace UnityEngine
{
	public class Texture : Object
	{
		public virtual int width { get { return 0; } }
		public virtual int height { get { return 0; } }
	}
}
