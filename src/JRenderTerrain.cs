using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

public class JRenderTerrain
{
	public class DetailMap
	{
		public bool isEmpty;
		public int[,] map;
	}
}
