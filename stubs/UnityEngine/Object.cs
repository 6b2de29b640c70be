// Stands in for the Unity engine (skeleton).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace UnityEngine
{
	public class Object
	{
		public string name { get; }
		public static Object Instantiate(Object original) { throw new NotImplementedException(); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { throw new NotImplementedException(); }
		public static void Destroy(Object obj) { throw new NotImplementedException(); }
		public static void DestroyImmediate(Object obj) { throw new NotImplementedException(); }
		public static implicit operator bool(Object exists) { throw new NotImplementedException(); }
		public static bool operator ==(Object x, Object y) { throw new NotImplementedException(); }
		public static bool operator !=(Object x, Object y) { throw new NotImplementedException(); }
		public override bool Equals(object other) { throw new NotImplementedException(); }
		public override int GetHashCode() { throw new NotImplementedException(); }
	}
}
