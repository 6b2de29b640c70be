// Stands in for the Unity engine: Vector3, a plain value type with the operators the game uses.
using System;
using System.Globalization;

namespace UnityEngine
{
	public struct Vector3
	{
		public float x;
		public float y;
		public float z;

		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

		public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }
		public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }

		/// <summary>Multiplies this vector component by component with scale.</summary>
		public void Scale(Vector3 scale) { x *= scale.x; y *= scale.y; z *= scale.z; }

		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator *(float d, Vector3 a) { return new Vector3(d * a.x, d * a.y, d * a.z); }

		// Helpers for the stand-in's own maths.
		internal static Vector3 Mul(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
		internal static Vector3 ScaleOf(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }
		internal static float Dot(Vector3 a, Vector3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }
		internal static Vector3 Cross(Vector3 a, Vector3 b)
		{
			return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
		}
		internal float Magnitude() { return (float)Math.Sqrt(x * x + y * y + z * z); }
		internal Vector3 Normalized()
		{
			float m = Magnitude();
			return m > 1e-5f ? new Vector3(x / m, y / m, z / m) : zero;
		}
		internal float this[int i]
		{
			// Any index other than 0 or 1 reads or writes z in this stub, unlike Unity, which
			// throws IndexOutOfRangeException.
			get { return i == 0 ? x : i == 1 ? y : z; }
			set { if (i == 0) x = value; else if (i == 1) y = value; else z = value; }
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1})", x, y, z);
		}
	}
}
