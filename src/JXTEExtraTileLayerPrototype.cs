using System;
using UnityEngine;

/// <summary>
/// An extra layer drawn over a tile with its own material, on the water surface when
/// useWaterHeights is set, else on the ground.
/// </summary>
[Serializable]
public class JXTEExtraTileLayerPrototype
{
	public bool useWaterHeights;
	public Material material;
}
