using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

public static class JConfig
{
	public const long FILE_VERSION = 0;
	public static bool editHouses;
	public static bool LOAD_THUMBNAILS;
	public static EParamTypes GetParamType(string name) { throw new NotImplementedException(); }
}
