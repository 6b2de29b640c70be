// Stands in for the Unity engine (skeleton).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace UnityEngine
{
	public class Material : Object
	{
		public Material(Material source) { throw new NotImplementedException(); }
		public Texture mainTexture { get; set; }
		public Color color { get; set; }
	}
}
