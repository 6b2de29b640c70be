// Stands in for the Unity engine (skeleton).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		public GameObject(string name) { throw new NotImplementedException(); }
		public Transform transform { get; }
		public int layer { get; set; }
		public string tag { get; set; }
		public Renderer renderer { get; }
		public void SetActive(bool value) { throw new NotImplementedException(); }
		public T GetComponent<T>() { throw new NotImplementedException(); }
		public T AddComponent<T>() where T : Component { throw new NotImplementedException(); }
	}
}
