using System;
using UnityEngine;

/// <summary>
/// A tree on a tile, at x, y (0..1 in the tile) spread over radius r. prototypeIndex points into
/// JElements' tree prototypes.
/// </summary>
[Serializable]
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

	/// <summary>
	/// The name of the tree prototype this tree uses.
	/// </summary>
	public string GetName()
	{
		return JElements.self.treePrototypes[prototypeIndex].name;
	}
}
