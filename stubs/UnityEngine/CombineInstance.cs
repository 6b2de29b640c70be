// Stands in for the Unity engine (skeleton).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace UnityEngine
{
	public struct CombineInstance
	{
		public Mesh mesh { get; set; }
		public int subMeshIndex { get; set; }
		public Matrix4x4 transform { get; set; }
	}
}
