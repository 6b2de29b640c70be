// Stands in for the Unity engine (skeleton).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace UnityEngine
{
	public struct Matrix4x4
	{
		public void SetTRS(Vector3 pos, Quaternion q, Vector3 s) { throw new NotImplementedException(); }
	}
}
