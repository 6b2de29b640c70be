using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

public class JXTerrainTileObjectData
{
	public int index;
	public float x;
	public float y;
	public float r;
	public float angle;
	public float minHeight;
	public float maxHeight;
	public float minWidthVariance;
	public float maxWidthVariance;
	public string GetName() { throw new NotImplementedException(); }
}
