// Stands in for the Unity engine (skeleton).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace UnityEngine
{
	public class Debug
	{
		public static void Log(object message) { throw new NotImplementedException(); }
		public static void LogError(object message) { throw new NotImplementedException(); }
		public static void LogWarning(object message) { throw new NotImplementedException(); }
		public static void LogException(Exception exception) { throw new NotImplementedException(); }
	}
}
