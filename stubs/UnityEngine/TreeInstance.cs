// Stands in for the Unity engine (skeleton).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace UnityEngine
{
	public struct TreeInstance
	{
		public Vector3 position;
		public float widthScale;
		public float heightScale;
		public Color32 color;
		public Color32 lightmapColor;
		public int prototypeIndex;
	}
}
