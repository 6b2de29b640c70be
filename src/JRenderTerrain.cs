using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows the terrain near the main camera: a block of cells on the Terrain and TerrainCollider
/// beside it, and their objects, buildings, animals and water under a GameObject of its own.
/// </summary>
public class JRenderTerrain : MonoBehaviour
{
	/// <summary>
	/// The detail counts of one cell for one detail prototype; map is made on the first non-zero
	/// count.
	/// </summary>
	public class DetailMap
	{
		public bool isEmpty = true;
		public int[,] map;
	}

	/// <summary>
	/// The cells a side of the shown block, a power of two; halved where the terrain is smaller.
	/// </summary>
	public int blockSize = 4;

	// Written where a cell has no details; SetDetailLayer only reads it.
	private static readonly int[,] noDetails = new int[JTerrainData.CELL_SIZE, JTerrainData.CELL_SIZE];
	private GameObject objects;
	private TerrainData terrainData;
	private JScenario shownScenario;
	private int size, blockX, blockY;
	private float[,] heights;
	private float[,,] alpha;
	private List<JCellData> shown = new List<JCellData>();
	private Dictionary<JCellData, GameObject> water = new Dictionary<JCellData, GameObject>();
	private bool inSuccession;

	void Awake()
	{
		objects = new GameObject("Objects");
	}

	void Update()
	{
		JCellData.localTime = Time.time;
		JScenario scenario = JGameControl.scenario;
		Camera cam = Camera.main;
		if (scenario == null || scenario.data == null || !cam)
			return;
		if (JDoSuccession.IsDoingSuccession)
		{
			inSuccession = true;
			return;
		}
		// The grazers of the year that has ended appear on the shown cells.
		if (inSuccession)
		{
			inSuccession = false;
			foreach (JCellData cell in shown)
				cell.UpdateShownSuccessionAnimals(objects);
		}

		JTerrainData data = scenario.data;
		float cellWorld = JTerrainData.CELL_SIZE * JTerrainData.HORIZONTAL_SCALE;
		int newSize = blockSize;
		while (newSize > data.cWidth || newSize > data.cHeight)
			newSize >>= 1;
		// The block is centred on the camera's ground point, clamped to the terrain.
		Vector3 ground = cam.transform.position;
		int newX = Mathf.Clamp(Mathf.RoundToInt(ground.x / cellWorld - newSize * 0.5f), 0, data.cWidth - newSize);
		int newY = Mathf.Clamp(Mathf.RoundToInt(ground.z / cellWorld - newSize * 0.5f), 0, data.cHeight - newSize);
		if (scenario != shownScenario || newSize != size || newX != blockX || newY != blockY)
			MoveBlock(scenario, newSize, newX, newY, cellWorld);

		List<TreeInstance> trees = new List<TreeInstance>();
		int resolution = size * JTerrainData.CELL_SIZE;
		foreach (JCellData cell in shown)
		{
			int offsetX = (cell.xIndex - blockX) * JTerrainData.CELL_SIZE;
			int offsetY = (cell.yIndex - blockY) * JTerrainData.CELL_SIZE;
			float worldX = cell.xIndex * cellWorld, worldY = cell.yIndex * cellWorld;
			cell.PrepareAsyncPart();
			DetailMap[] detailMaps = new DetailMap[terrainData.detailPrototypes.Length];
			for (int i = 0; i < detailMaps.Length; i++)
				detailMaps[i] = new DetailMap();
			cell.AddElementsAsyncPart(alpha, detailMaps, offsetX, offsetY);
			for (int i = 0; i < detailMaps.Length; i++)
				terrainData.SetDetailLayer(offsetX, offsetY, i, detailMaps[i].isEmpty ? noDetails : detailMaps[i].map);
			cell.CopyHeightmap(heights, offsetX * 4, offsetY * 4);
			cell.AddTrees(trees, offsetX, offsetY, resolution);
			cell.AddObjects(objects, worldX, worldY, JTerrainData.HORIZONTAL_SCALE);
			Mesh waterMesh = cell.MakeWaterMesh();
			if (waterMesh == null)
			{
				RemoveWater(cell);
				continue;
			}
			GameObject waterGO;
			if (!water.TryGetValue(cell, out waterGO))
			{
				waterGO = new GameObject("water " + cell.xIndex + ":" + cell.yIndex);
				waterGO.layer = 4;
				waterGO.transform.parent = objects.transform;
				waterGO.transform.position = new Vector3(worldX, 0f, worldY);
				waterGO.transform.localScale = new Vector3(JTerrainData.HORIZONTAL_SCALE, 1f, JTerrainData.HORIZONTAL_SCALE);
				waterGO.AddComponent<MeshFilter>();
				waterGO.AddComponent<MeshRenderer>();
				water.Add(cell, waterGO);
			}
			waterGO.GetComponent<MeshFilter>().sharedMesh = waterMesh;
		}
		terrainData.SetHeights(0, 0, heights);
		terrainData.SetAlphamaps(0, 0, alpha);
		terrainData.treeInstances = trees.ToArray();

		foreach (JCellData cell in data.cells)
			cell.TryCleanup();
	}

	/// <summary>
	/// Hides the cells that leave the block and gives the Terrain and its collider new data for
	/// the block of size cells a side at cell (x, y); a cell is cellWorld world units a side.
	/// </summary>
	private void MoveBlock(JScenario scenario, int newSize, int x, int y, float cellWorld)
	{
		List<JCellData> block = new List<JCellData>();
		for (int cy = y; cy < y + newSize; cy++)
			for (int cx = x; cx < x + newSize; cx++)
				block.Add(scenario.data.GetCell(cx, cy));
		foreach (JCellData cell in shown)
		{
			if (scenario != shownScenario || !block.Contains(cell))
			{
				cell.BecameInvisible();
				RemoveWater(cell);
			}
		}
		shown = block;
		shownScenario = scenario;
		size = newSize;
		blockX = x;
		blockY = y;

		int resolution = size * JTerrainData.CELL_SIZE;
		// The heightmap has 4 samples a tile.
		int samples = resolution * 4 + 1;
		float side = size * cellWorld;
		transform.position = new Vector3(x * cellWorld, 0f, y * cellWorld);
		terrainData = new TerrainData();
		terrainData.heightmapResolution = samples;
		terrainData.size = new Vector3(side, JTerrainData.VERTICAL_SCALE, side);
		terrainData.alphamapResolution = resolution;
		TreePrototype[] treePrototypes = new TreePrototype[JElements.self.treePrototypes.Length];
		for (int i = 0; i < treePrototypes.Length; i++)
		{
			treePrototypes[i] = new TreePrototype();
			treePrototypes[i].prefab = JElements.self.treePrototypes[i];
		}
		terrainData.treePrototypes = treePrototypes;
		terrainData.detailPrototypes = JElements.self.detailPrototypes;
		terrainData.SetDetailResolution(resolution, 16);
		heights = new float[samples, samples];
		alpha = new float[resolution, resolution, 4];
		GetComponent<Terrain>().terrainData = terrainData;
		GetComponent<TerrainCollider>().terrainData = terrainData;
	}

	private void RemoveWater(JCellData cell)
	{
		GameObject waterGO;
		if (water.TryGetValue(cell, out waterGO))
		{
			Destroy(waterGO);
			water.Remove(cell);
		}
	}
}
