using System;
using UnityEngine;

/// <summary>
/// One look (variant) of a vegetation: splat amounts, trees, objects, details and extra layers.
/// </summary>
[Serializable]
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

	public JXTerrainTile()
	{
		// Starts with empty arrays, so none of them is ever null.
		trees = new JXTerrainTileTreeData[0];
		objects = new JXTerrainTileObjectData[0];
		detailCounts = new int[0];
		extraLayers = new int[0];
	}
}
