// Stands in for the Unity engine (skeleton).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace UnityEngine
{
	public sealed class Camera : Behaviour
	{
		public static Camera main { get; }
		public RenderTexture targetTexture { get; set; }
		public void Render() { throw new NotImplementedException(); }
		public Ray ScreenPointToRay(Vector3 pos) { throw new NotImplementedException(); }
	}
}
