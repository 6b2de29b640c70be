using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

public static class MyDebug
{
	public static void LogError(string msg) { throw new NotImplementedException(); }
}
