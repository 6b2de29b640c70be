// Stands in for the Unity engine (skeleton).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace UnityEngine
{
	public struct Vector3
	{
		public float x;
		public float y;
		public float z;
		public Vector3(float x, float y, float z) { throw new NotImplementedException(); }
		public static Vector3 one { get; }
		public void Scale(Vector3 scale) { throw new NotImplementedException(); }
		public static Vector3 operator +(Vector3 a, Vector3 b) { throw new NotImplementedException(); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { throw new NotImplementedException(); }
		public static Vector3 operator *(float d, Vector3 a) { throw new NotImplementedException(); }
	}
}
