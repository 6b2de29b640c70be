// Stands in for the Unity engine (skeleton).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace UnityEngine
{
	public enum KeyCode
	{
		RightShift = 303,
		LeftShift = 304,
		RightAlt = 307,
		LeftAlt = 308,
	}
}
