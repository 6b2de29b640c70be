// Stands in for the Unity engine (skeleton).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace UnityEngine
{
	public struct Mathf
	{
		public static float Sin(float f) { throw new NotImplementedException(); }
		public static float Cos(float f) { throw new NotImplementedException(); }
		public static float Sqrt(float f) { throw new NotImplementedException(); }
		public static float Pow(float f, float p) { throw new NotImplementedException(); }
		public static float Min(float a, float b) { throw new NotImplementedException(); }
		public static int Min(int a, int b) { throw new NotImplementedException(); }
		public static float Max(float a, float b) { throw new NotImplementedException(); }
		public static int Max(int a, int b) { throw new NotImplementedException(); }
		public static int RoundToInt(float f) { throw new NotImplementedException(); }
		public static float Clamp(float value, float min, float max) { throw new NotImplementedException(); }
		public static int Clamp(int value, int min, int max) { throw new NotImplementedException(); }
		public static float Clamp01(float value) { throw new NotImplementedException(); }
	}
}
