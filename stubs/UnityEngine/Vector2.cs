// Stands in for the Unity engine (skeleton).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace UnityEngine
{
	public struct Vector2
	{
		public Vector2(float x, float y) { throw new NotImplementedException(); }
	}
}
