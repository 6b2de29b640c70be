// Stands in for the Unity engine (skeleton).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace UnityEngine
{
	public sealed class TextMesh : Component
	{
		public string text { get; set; }
		public Font font { get; }
	}
}
