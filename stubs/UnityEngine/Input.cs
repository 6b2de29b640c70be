// Stands in for the Unity engine (skeleton).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace UnityEngine
{
	public sealed class Input
	{
		public static Vector3 mousePosition { get; }
		public static bool GetMouseButtonDown(int button) { throw new NotImplementedException(); }
		public static bool GetMouseButtonUp(int button) { throw new NotImplementedException(); }
		public static bool GetKey(KeyCode key) { throw new NotImplementedException(); }
	}
}
