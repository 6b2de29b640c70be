// Stands in for the Unity engine: TerrainData, the plain data of a terrain: its heightmap, alphamap,
// detail layers, trees and size.
using System;

namespace UnityEngine
{
	public sealed class TerrainData : Object
	{
		private float[,] heights;
		private float[,,] alphamaps;
		private int[][,] detailLayers;

		/// <summary>The world size: the width (x), the height of a sample of 1 (y) and the length (z).</summary>
		public Vector3 size { get; set; }

		/// <summary>Samples a side; setting it clears the heightmap.</summary>
		public int heightmapResolution
		{
			get { return heights == null ? 0 : heights.GetLength(0); }
			set { heights = new float[value, value]; }
		}

		/// <summary>Samples a side; the first SetAlphamaps gives the number of layers.</summary>
		public int alphamapResolution { get; set; }

		public TreeInstance[] treeInstances { get; set; } = new TreeInstance[0];
		public TreePrototype[] treePrototypes { get; set; } = new TreePrototype[0];
		public DetailPrototype[] detailPrototypes { get; set; } = new DetailPrototype[0];

		/// <summary>Heights from 0 to 1, indexed [z, x].</summary>
		public void SetHeights(int xBase, int yBase, float[,] values)
		{
			for (int y = 0; y < values.GetLength(0); y++)
				for (int x = 0; x < values.GetLength(1); x++)
					heights[y + yBase, x + xBase] = values[y, x];
		}

		public float[,] GetHeights(int xBase, int yBase, int width, int height)
		{
			float[,] values = new float[height, width];
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
					values[y, x] = heights[y + yBase, x + xBase];
			return values;
		}

		/// <summary>Weights indexed [z, x, layer].</summary>
		public void SetAlphamaps(int x, int y, float[,,] map)
		{
			int layers = map.GetLength(2);
			if (alphamaps == null)
				alphamaps = new float[alphamapResolution, alphamapResolution, layers];
			for (int i = 0; i < map.GetLength(0); i++)
				for (int j = 0; j < map.GetLength(1); j++)
					for (int k = 0; k < layers; k++)
						alphamaps[i + y, j + x, k] = map[i, j, k];
		}

		public float[,,] GetAlphamaps(int x, int y, int width, int height)
		{
			int layers = alphamaps.GetLength(2);
			float[,,] map = new float[height, width, layers];
			for (int i = 0; i < height; i++)
				for (int j = 0; j < width; j++)
					for (int k = 0; k < layers; k++)
						map[i, j, k] = alphamaps[i + y, j + x, k];
			return map;
		}

		/// <summary>Clears the detail layers, one a prototype; resolutionPerPatch only groups them for drawing.</summary>
		public void SetDetailResolution(int detailResolution, int resolutionPerPatch)
		{
			detailLayers = new int[detailPrototypes.Length][,];
			for (int i = 0; i < detailLayers.Length; i++)
				detailLayers[i] = new int[detailResolution, detailResolution];
		}

		/// <summary>Counts indexed [z, x].</summary>
		public void SetDetailLayer(int xBase, int yBase, int layer, int[,] details)
		{
			for (int y = 0; y < details.GetLength(0); y++)
				for (int x = 0; x < details.GetLength(1); x++)
					detailLayers[layer][y + yBase, x + xBase] = details[y, x];
		}

		public int[,] GetDetailLayer(int xBase, int yBase, int width, int height, int layer)
		{
			int[,] details = new int[height, width];
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
					details[y, x] = detailLayers[layer][y + yBase, x + xBase];
			return details;
		}

		/// <summary>The world height at (x, z) from the terrain's corner, bilinear between samples.</summary>
		internal float SampleHeight(float x, float z)
		{
			int last = heights.GetLength(0) - 1;
			float fx = Math.Clamp(x / size.x * last, 0f, last), fz = Math.Clamp(z / size.z * last, 0f, last);
			int ix = Math.Min((int)fx, last - 1), iz = Math.Min((int)fz, last - 1);
			float dx = fx - ix, dz = fz - iz;
			return size.y * (heights[iz, ix] * (1 - dx) * (1 - dz) + heights[iz, ix + 1] * dx * (1 - dz)
				+ heights[iz + 1, ix] * (1 - dx) * dz + heights[iz + 1, ix + 1] * dx * dz);
		}
	}
}
