// Stands in for the Unity engine (skeleton).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace UnityEngine
{
	public sealed class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; }
	}
}
