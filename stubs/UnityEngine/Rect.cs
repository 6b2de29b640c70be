// Stands in for the Unity engine: Rect, a position and size in GUI pixels (y grows downwards).
using System.Globalization;

namespace UnityEngine
{
	public struct Rect
	{
		public float x { get; set; }
		public float y { get; set; }
		public float width { get; set; }
		public float height { get; set; }

		public Rect(float x, float y, float width, float height)
		{
			this.x = x; this.y = y; this.width = width; this.height = height;
		}

		/// <summary>True when the point is inside: the left and top edges count, the right and bottom ones do not.</summary>
		public bool Contains(Vector2 point)
		{
			float xMin = width < 0 ? x + width : x, xMax = width < 0 ? x : x + width;
			float yMin = height < 0 ? y + height : y, yMax = height < 0 ? y : y + height;
			return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height);
		}
	}
}
