// Stands in for the Unity engine (skeleton).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace UnityEngine
{
	public class Component : Object
	{
		public Transform transform { get; }
		public GameObject gameObject { get; }
		public T GetComponent<T>() { throw new NotImplementedException(); }
	}
}
