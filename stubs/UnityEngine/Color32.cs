// Stands in for the Unity engine (skeleton).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace UnityEngine
{
	public struct Color32
	{
		public byte r;
		public byte g;
		public byte b;
		public Color32(byte r, byte g, byte b, byte a) { throw new NotImplementedException(); }
		public static implicit operator Color32(Color c) { throw new NotImplementedException(); }
	}
}
