using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

public static class JStringUtils
{
	public static string Vector3ToString(Vector3 v) { throw new NotImplementedException(); }
	public static string IAToString(int[] a) { throw new NotImplementedException(); }
	public static int[] StringToIA(string s) { throw new NotImplementedException(); }
	public static Color StringToColor(string s) { throw new NotImplementedException(); }
	public static string ColorToString(Color c) { throw new NotImplementedException(); }
}
