// Stands in for the Unity engine (skeleton).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace UnityEngine
{
	public sealed class Texture2D : Texture
	{
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) { throw new NotImplementedException(); }
		public void ReadPixels(Rect source, int destX, int destY) { throw new NotImplementedException(); }
		public void Apply() { throw new NotImplementedException(); }
		public bool LoadImage(byte[] data) { throw new NotImplementedException(); }
		public byte[] EncodeToPNG() { throw new NotImplementedException(); }
	}
}
