// Stands in for the Unity engine (skeleton).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace UnityEngine
{
	public class RenderTexture : Texture
	{
		public static RenderTexture active { get; set; }
		public static RenderTexture GetTemporary(int width, int height) { throw new NotImplementedException(); }
		public static void ReleaseTemporary(RenderTexture temp) { throw new NotImplementedException(); }
	}
}
