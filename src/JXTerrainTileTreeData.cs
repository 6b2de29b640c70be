using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

public class JXTerrainTileTreeData
{
	public int prototypeIndex;
	public float x;
	public float y;
	public float r;
	public float minHeight;
	public float maxHeight;
	public float minWidthVariance;
	public float maxWidthVariance;
	public Color colorFrom;
	public Color colorTo;
	public string GetName() { throw new NotImplementedException(); }
}
