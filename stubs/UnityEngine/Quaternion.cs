// Stands in for the Unity engine (skeleton).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace UnityEngine
{
	public struct Quaternion
	{
		public static Quaternion identity { get; }
		public Vector3 eulerAngles { get; }
		public static Quaternion Euler(float x, float y, float z) { throw new NotImplementedException(); }
	}
}
