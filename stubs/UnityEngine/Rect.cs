// Stands in for the Unity engine (skeleton).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace UnityEngine
{
	public struct Rect
	{
		public Rect(float x, float y, float width, float height) { throw new NotImplementedException(); }
		public float width { get; set; }
		public float height { get; set; }
		public bool Contains(Vector2 point) { throw new NotImplementedException(); }
	}
}
