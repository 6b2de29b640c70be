// Stands in for the Unity engine (skeleton).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace UnityEngine
{
	public struct Color
	{
		public static Color black { get; }
		public static Color white { get; }
		public static Color Lerp(Color a, Color b, float t) { throw new NotImplementedException(); }
	}
}
