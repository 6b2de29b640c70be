using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

public class JXTerrainTile
{
	public int index;
	public JXVegetation vegetation;
	public float am0;
	public float am1;
	public float am2;
	public Texture2D icon;
	public JXTerrainTileTreeData[] trees;
	public JXTerrainTileObjectData[] objects;
	public int[] detailCounts;
	public int[] extraLayers;
}
