using System;

/// <summary>
/// An object on a tile, at x, y (0..1 in the tile) spread over radius r. index points into
/// JElements' object prefabs.
/// </summary>
[Serializable]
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

	/// <summary>
	/// The name of the object prefab this object uses.
	/// </summary>
	public string GetName()
	{
		return JElements.self.objectPrefabs[index].name;
	}
}
