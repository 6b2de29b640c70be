using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Collects the extra tile layers of one cell into one mesh, with a triangle list per layer.
/// </summary>
public class JRenderTerrainSticker
{
	public List<Vector3> points = new List<Vector3>();
	public List<Vector2> uvs = new List<Vector2>();
	/// <summary>
	/// One triangle list per layer, made on first use; null for unused layers.
	/// </summary>
	public List<int>[] indices;
	
	private int cellSize;
	private float lift;
	
	public JRenderTerrainSticker(int layerCount, int cellSize, float lift)
	{
		indices = new List<int>[layerCount];
		this.cellSize = cellSize;
		this.lift = lift;
	}
	
	/// <summary>
	/// Adds tile (x, y) of the cell to the layer as quads on the height map samples it covers,
	/// raised by lift, in world units.
	/// </summary>
	public void AddTile(int layer, int x, int y, float[,] heightMap)
	{
		// A 257x257 map over a 64 tile cell gives 4 samples a tile.
		int samples = (heightMap.GetLength(0) - 1) / cellSize;
		float step = 1f / samples;
		float scale = JTerrainData.HORIZONTAL_SCALE;
		
		if (indices[layer] == null)
			indices[layer] = new List<int>();
		List<int> layerIndices = indices[layer];
		
		int index = points.Count;
		int row = samples + 1;
		for (int j = 0; j <= samples; ++j)
		{
			for (int i = 0; i <= samples; ++i)
			{
				float h = heightMap[y * samples + j, x * samples + i];
				points.Add(new Vector3((x + i * step) * scale, h + lift, (y + j * step) * scale));
				uvs.Add(new Vector2(i * step, j * step));
			}
		}
		for (int j = 0; j < samples; ++j)
		{
			for (int i = 0; i < samples; ++i)
			{
				int i0 = index + j * row + i;
				// Same winding as the brush of JEditAreas, so each quad faces upward.
				layerIndices.Add(i0 + 1);
				layerIndices.Add(i0);
				layerIndices.Add(i0 + row);
				
				layerIndices.Add(i0 + 1);
				layerIndices.Add(i0 + row);
				layerIndices.Add(i0 + row + 1);
			}
		}
	}
}
