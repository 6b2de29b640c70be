// Stands in for the Unity engine (skeleton).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace UnityEngine
{
	public sealed class DetailPrototype
	{
		public GameObject prototype { get; }
		public Texture2D prototypeTexture { get; }
	}
}
