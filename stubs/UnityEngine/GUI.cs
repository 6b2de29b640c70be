// Stands in for the Unity engine (skeleton).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace UnityEngine
{
	public class GUI
	{
		public delegate void WindowFunction(int id);
		public static Rect Window(int id, Rect clientRect, WindowFunction func, string text, GUIStyle style) { throw new NotImplementedException(); }
		public static void BringWindowToFront(int windowID) { throw new NotImplementedException(); }
		public static void Label(Rect position, string text) { throw new NotImplementedException(); }
	}
}
