// Stands in for the Unity engine (skeleton).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		public Transform parent { get; set; }
		public Vector3 position { get; }
		public Vector3 localPosition { get; set; }
		public Vector3 localScale { get; set; }
		public Quaternion localRotation { get; set; }
		public Vector3 forward { get; }
		public void LookAt(Vector3 worldPosition) { throw new NotImplementedException(); }
		public IEnumerator GetEnumerator() { throw new NotImplementedException(); }
	}
}
