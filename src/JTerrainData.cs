/*
 * Stores a terrain map as a row-major grid of JCellData blocks, each CELL_SIZE by CELL_SIZE
 * points. Per-point reads and writes go to the right block by splitting a point coordinate into a
 * cell index and an in-cell offset. Load and Save exchange terrain.dat, which holds a version, the
 * width and height, and one modus byte per cell; each cell saves its own data through
 * SaveIfNeeded, and the road manager handles roads. The ProcessTargetArea methods walk bit-packed
 * per-cell target masks and call a delegate for each marked point. UpdateAdjustedWaterMap derives
 * a Sloot strength and a lowered water height from the low bits of nearby special values.
 */
using System;
using System.IO;
using UnityEngine;

/// <summary>
/// width and height count points and stay multiples of CELL_SIZE; cWidth and cHeight count cells,
/// so a 256 by 192 map has a 4 by 3 grid of 12 cells.
/// </summary>
public class JTerrainData
{
	/// <summary>
	/// Rejects sizes that are not multiples of 64 or are below 128, so the smallest grid is 2 by 2
	/// cells; both checks throw a plain Exception.
	/// </summary>
	public JTerrainData(JScenario scenario, int width, int height)
	{
		if (width % JTerrainData.CELL_SIZE != 0 || height % JTerrainData.CELL_SIZE != 0)
		{
			throw new Exception("dimensions should be dividable by " + JTerrainData.CELL_SIZE);
		}
		if (width < JTerrainData.MIN_SIZE || height < JTerrainData.MIN_SIZE)
		{
			throw new Exception("dimensions should be at least " + JTerrainData.MIN_SIZE);
		}
		this.scenario = scenario;
		this.width = width;
		this.height = height;
		this.cWidth = this.width / JTerrainData.CELL_SIZE;
		this.cHeight = this.height / JTerrainData.CELL_SIZE;
		this.cells = new JCellData[this.cWidth * this.cHeight];
		for (int i = 0; i < this.cHeight; i++)
		{
			for (int j = 0; j < this.cWidth; j++)
			{
				// A cell at column j and row i sits at index j + i * cWidth; every per-point
				// accessor below uses this layout.
				this.cells[j + i * this.cWidth] = new JCellData(scenario, j, i);
			}
		}
		this.roads = new JRoadMgr(scenario);
	}

	/// <summary>
	/// Crops the grid to the countX by countY block whose top-left cell is (cx, cy). The block must
	/// lie inside the current grid, since the source index is not checked against cWidth or
	/// cHeight.
	/// </summary>
	public void Resize(int cx, int cy, int countX, int countY)
	{
		JCellData[] newCells = new JCellData[countX * countY];
		for (int i = 0; i < countY; i++)
		{
			for (int j = 0; j < countX; j++)
			{
				JCellData jcellData = this.cells[j + cx + (i + cy) * this.cWidth];
				// Cells are reused rather than copied, so each is loaded before its grid indices
				// are renumbered to its place in the new block; a loaded cell keeps its edits.
				if (!jcellData.isLoaded)
					jcellData.Load();
				jcellData.xIndex = j;
				jcellData.yIndex = i;
				newCells[j + i * countX] = jcellData;
			}
		}
		this.cells = newCells;
		this.cWidth = countX;
		this.cHeight = countY;
		this.width = this.cWidth * JTerrainData.CELL_SIZE;
		this.height = this.cHeight * JTerrainData.CELL_SIZE;
		// Roads move by the same offset in points: a cell offset of cx = 2 shifts them by 128 and
		// keeps a span of countX * 64 points.
		this.roads.MoveRoads(cx * JTerrainData.CELL_SIZE, cy * JTerrainData.CELL_SIZE, countX * JTerrainData.CELL_SIZE, countY * JTerrainData.CELL_SIZE);
	}

	/// <summary>
	/// Used only by Load; every other field stays unset until Load fills it in.
	/// </summary>
	private JTerrainData(JScenario scenario)
	{
		this.scenario = scenario;
	}

	public static JTerrainData Load(JScenario scenario)
	{
		JTerrainData jterrainData = new JTerrainData(scenario);
		// A save-game folder takes priority over the scenario folder. The name is joined without a
		// separator, so the path must already end in one, which Save guarantees when it stores
		// saveGamePath.
		string fileName = scenario.saveGamePath;
		if (fileName == null)
		{
			fileName = scenario.scenarioPath;
		}
		fileName += "terrain.dat";
		using FileStream input = new FileStream(fileName, FileMode.Open);
		BinaryReader binaryReader = new BinaryReader(input);
		if (binaryReader.ReadInt64() != JConfig.FILE_VERSION)
		{
			binaryReader.Close();
			throw new Exception("Wrong version for " + fileName);
		}
		jterrainData.width = binaryReader.ReadInt32();
		jterrainData.height = binaryReader.ReadInt32();
		// The width read from the file is not checked against CELL_SIZE the way the public
		// constructor checks it; integer division drops any remainder.
		jterrainData.cWidth = jterrainData.width / JTerrainData.CELL_SIZE;
		jterrainData.cHeight = jterrainData.height / JTerrainData.CELL_SIZE;
		jterrainData.cells = new JCellData[jterrainData.cWidth * jterrainData.cHeight];
		for (int i = 0; i < jterrainData.cHeight; i++)
		{
			for (int j = 0; j < jterrainData.cWidth; j++)
			{
				JCellData jcellData = new JCellData(scenario, j, i);
				jterrainData.cells[j + i * jterrainData.cWidth] = jcellData;
				// Right after the width and height, the file holds one modus byte per cell in the
				// same row-major order that Save writes them.
				byte modus = binaryReader.ReadByte();
				jcellData.SetModus(modus);
			}
		}
		binaryReader.Close();
		jterrainData.roads = new JRoadMgr(scenario);
		jterrainData.roads.Load(scenario);
		return jterrainData;
	}

	/// <summary>
	/// path is a folder, and the file always goes to path/terrain.dat. Each cell runs SaveIfNeeded
	/// before its modus byte is written, so the byte reflects the cell's state after its own save.
	/// </summary>
	public void Save(string path, bool saveAllCells)
	{
		using FileStream output = new FileStream(path + Path.DirectorySeparatorChar + "terrain.dat", FileMode.Create);
		BinaryWriter binaryWriter = new BinaryWriter(output);
		binaryWriter.Write(JConfig.FILE_VERSION);
		binaryWriter.Write(this.width);
		binaryWriter.Write(this.height);
		bool isGameMode = this.scenario.IsGameMode;
		// This is true only in game mode, when saving to a folder other than the current save-game
		// folder, and only if a save-game folder already exists. The first save of a game, with
		// saveGamePath null, gives false.
		bool convertRelativePaths = isGameMode && path != this.scenario.saveGamePath && this.scenario.saveGamePath != null;
		for (int i = 0; i < this.cHeight; i++)
		{
			for (int j = 0; j < this.cWidth; j++)
			{
				JCellData jcellData = this.cells[j + this.cWidth * i];
				jcellData.SaveIfNeeded(path, convertRelativePaths, saveAllCells);
				binaryWriter.Write(jcellData.GetModus());
			}
		}
		binaryWriter.Close();
		output.Close();
		// Roads are written only outside game mode. In game mode the folder becomes saveGamePath
		// instead, so a later Load reads the cells from there.
		if (!isGameMode)
		{
			this.roads.Save(path);
		}
		else
		{
			// The saved cells now live in this folder.
			this.scenario.saveGamePath = path.EndsWith(Path.DirectorySeparatorChar.ToString()) ? path : path + Path.DirectorySeparatorChar;
		}
	}

	public void ClearParamType(EParamTypes t)
	{
		foreach (JCellData jcellData in this.cells)
		{
			jcellData.ClearParamType(t);
		}
	}

	/// <summary>
	/// Cells with no map for targetId are skipped. A map holds 64 * 64 / 8 = 512 bytes, row by row,
	/// and processFunc receives in-cell coordinates from 0 to 63.
	/// </summary>
	public void ProcessTargetArea(int targetId, JTerrainData.DProcessCellData processFunc, object extra)
	{
		foreach (JCellData jcellData in this.cells)
		{
			byte[] targetMap = jcellData.GetTargetMap(targetId);
			if (targetMap != null)
			{
				int dataIndex = 0;
				// The bit mask starts at 0x80 (128, the top bit of a byte) so the first point
				// reads a fresh byte. After that it moves from 1 up to 128, and each byte covers 8
				// points in a row, lowest bit first.
				int bitMask = 0x80;
				int newData = 0;
				for (int j = 0; j < JTerrainData.CELL_SIZE; j++)
				{
					for (int k = 0; k < JTerrainData.CELL_SIZE; k++)
					{
						if (bitMask == 0x80)
						{
							newData = targetMap[dataIndex++];
							bitMask = 1;
						}
						else
						{
							bitMask <<= 1;
						}
						if ((newData & bitMask) != 0)
						{
							processFunc(jcellData, k, j, extra);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Runs only in game mode and when progress has a measure map for this action. A marked point
	/// is processed only if the measure map's matching cell stores val there. Cells whose measure
	/// cell has a zero count for val are skipped whole.
	/// </summary>
	public void ProcessTargetAreaMeasure(int targetId, EActionTypes action, JTerrainData.DProcessCellData processFunc, object extra)
	{
		if (!this.scenario.IsGameMode)
		{
			return;
		}
		JMeasureMap measureMap = this.scenario.progress.GetMeasureMap(action);
		if (measureMap == null)
		{
			return;
		}
		// Only the low four bits are compared; for example, an action value of 35 gives val 35 &
		// 15 = 3.
		int val = (int)action & 15;
		foreach (JCellData jcellData in this.cells)
		{
			byte[] targetMap = jcellData.GetTargetMap(targetId);
			if (targetMap != null)
			{
				// The measure map is indexed by the same cell indices as this grid.
				JAreaMapCell cell = measureMap.GetCell(jcellData.xIndex, jcellData.yIndex);
				if (cell != null && cell.GetCount(val) > 0)
				{
					int dataIndex = 0;
					int bitMask = 0x80;
					int newData = 0;
					for (int j = 0; j < JTerrainData.CELL_SIZE; j++)
					{
						for (int k = 0; k < JTerrainData.CELL_SIZE; k++)
						{
							if (bitMask == 0x80)
							{
								newData = targetMap[dataIndex++];
								bitMask = 1;
							}
							else
							{
								bitMask <<= 1;
							}
							if ((newData & bitMask) != 0 && cell.Get(k, j) == val)
							{
								processFunc(jcellData, k, j, extra);
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Works like ProcessTargetAreaMeasure, but filters by the single inventarisation map, which
	/// serves every research type, using the low four bits of research.
	/// </summary>
	public void ProcessTargetAreaResearch(int targetId, EResearchTypes research, JTerrainData.DProcessCellData processFunc, object extra)
	{
		if (!this.scenario.IsGameMode)
		{
			return;
		}
		int val = (int)research & 15;
		JInventarisationMap inventarisationMap = this.scenario.progress.GetInventarisationMap();
		if (inventarisationMap == null)
		{
			return;
		}
		foreach (JCellData jcellData in this.cells)
		{
			byte[] targetMap = jcellData.GetTargetMap(targetId);
			if (targetMap != null)
			{
				JAreaMapCell cell = inventarisationMap.GetCell(jcellData.xIndex, jcellData.yIndex);
				if (cell != null && cell.GetCount(val) > 0)
				{
					int dataIndex = 0;
					int bitMask = 0x80;
					int newData = 0;
					for (int j = 0; j < JTerrainData.CELL_SIZE; j++)
					{
						for (int k = 0; k < JTerrainData.CELL_SIZE; k++)
						{
							if (bitMask == 0x80)
							{
								newData = targetMap[dataIndex++];
								bitMask = 1;
							}
							else
							{
								bitMask <<= 1;
							}
							if ((newData & bitMask) != 0 && cell.Get(k, j) == val)
							{
								processFunc(jcellData, k, j, extra);
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Has no bounds check, so x and y must lie on the map. Worked example: x = 70, y = 3 gives
	/// cell column 1, row 0, and in-cell point (6, 3). The offset is 3 * 64 + 6 = 198, which is
	/// byte 24, bit 6 (mask 64). This is the same lowest-bit-first packing that ProcessTargetArea
	/// reads.
	/// </summary>
	public bool CheckTargetMapAt(int targetId, int x, int y)
	{
		int cellIndex = (x >> JTerrainData.CELL_SIZE2EXP) + this.cWidth * (y >> JTerrainData.CELL_SIZE2EXP);
		byte[] targetMap = this.cells[cellIndex].GetTargetMap(targetId);
		if (targetMap == null)
		{
			return false;
		}
		x &= JTerrainData.CELL_MASK;
		y &= JTerrainData.CELL_MASK;
		int offset = y << JTerrainData.CELL_SIZE2EXP | x;
		int bits = targetMap[offset >> 3];
		int mask = 1 << (offset & 7);
		return (bits & mask) != 0;
	}

	public void RemoveUnusedParameters()
	{
		foreach (JCellData jcellData in this.cells)
		{
			jcellData.RemoveUnusedParameters();
		}
	}

	public string GetDebugHeight(int x, int y)
	{
		if (x < 0 || y < 0 || x >= this.width || y >= this.height)
		{
			return string.Empty;
		}
		// x >> CELL_SIZE2EXP and x & CELL_MASK split a point coordinate into cell index and in-cell
		// offset; x = 130 gives cell 2, offset 2.
		int cellIndex = (x >> JTerrainData.CELL_SIZE2EXP) + this.cWidth * (y >> JTerrainData.CELL_SIZE2EXP);
		x &= JTerrainData.CELL_MASK;
		y &= JTerrainData.CELL_MASK;
		return this.cells[cellIndex].GetDebugHeight(x, y);
	}

	/// <summary>
	/// Like the other per-point accessors here, it returns a default (0 here) for points off the
	/// map rather than throwing, and the setters return without writing.
	/// </summary>
	public float GetHeight(int x, int y)
	{
		if (x < 0 || y < 0 || x >= this.width || y >= this.height)
		{
			return 0f;
		}
		int cellIndex = (x >> JTerrainData.CELL_SIZE2EXP) + this.cWidth * (y >> JTerrainData.CELL_SIZE2EXP);
		x &= JTerrainData.CELL_MASK;
		y &= JTerrainData.CELL_MASK;
		return this.cells[cellIndex].GetHeight(x, y);
	}

	public float GetWaterHeight(int x, int y)
	{
		if (x < 0 || y < 0 || x >= this.width || y >= this.height)
		{
			return 0f;
		}
		int cellIndex = (x >> JTerrainData.CELL_SIZE2EXP) + this.cWidth * (y >> JTerrainData.CELL_SIZE2EXP);
		x &= JTerrainData.CELL_MASK;
		y &= JTerrainData.CELL_MASK;
		return this.cells[cellIndex].GetWaterHeight(x, y);
	}

	public float GetAdjustedWaterHeight(int x, int y)
	{
		if (x < 0 || y < 0 || x >= this.width || y >= this.height)
		{
			return 0f;
		}
		int cellIndex = (x >> JTerrainData.CELL_SIZE2EXP) + this.cWidth * (y >> JTerrainData.CELL_SIZE2EXP);
		x &= JTerrainData.CELL_MASK;
		y &= JTerrainData.CELL_MASK;
		return this.cells[cellIndex].GetAdjustedWaterHeight(x, y);
	}

	public JXSuccession GetSuccession(int x, int y)
	{
		if (x < 0 || y < 0 || x >= this.width || y >= this.height)
		{
			return null;
		}
		int cellIndex = (x >> JTerrainData.CELL_SIZE2EXP) + this.cWidth * (y >> JTerrainData.CELL_SIZE2EXP);
		x &= JTerrainData.CELL_MASK;
		y &= JTerrainData.CELL_MASK;
		return this.cells[cellIndex].GetSuccession(x, y);
	}

	public JXVegetation GetVegetation(int x, int y)
	{
		if (x < 0 || y < 0 || x >= this.width || y >= this.height)
		{
			return null;
		}
		int cellIndex = (x >> JTerrainData.CELL_SIZE2EXP) + this.cWidth * (y >> JTerrainData.CELL_SIZE2EXP);
		x &= JTerrainData.CELL_MASK;
		y &= JTerrainData.CELL_MASK;
		return this.cells[cellIndex].GetVegetation(x, y);
	}

	/// <summary>
	/// variant is set to 0 on the off-map path because an out parameter must be assigned before
	/// returning.
	/// </summary>
	public JXVegetation GetVegetation(int x, int y, out int variant)
	{
		if (x < 0 || y < 0 || x >= this.width || y >= this.height)
		{
			variant = 0;
			return null;
		}
		int cellIndex = (x >> JTerrainData.CELL_SIZE2EXP) + this.cWidth * (y >> JTerrainData.CELL_SIZE2EXP);
		x &= JTerrainData.CELL_MASK;
		y &= JTerrainData.CELL_MASK;
		return this.cells[cellIndex].GetVegetation(x, y, out variant);
	}

	public byte GetData(EParamTypes t, int x, int y)
	{
		if (x < 0 || y < 0 || x >= this.width || y >= this.height)
		{
			return 0;
		}
		int cellIndex = (x >> JTerrainData.CELL_SIZE2EXP) + this.cWidth * (y >> JTerrainData.CELL_SIZE2EXP);
		x &= JTerrainData.CELL_MASK;
		y &= JTerrainData.CELL_MASK;
		return this.cells[cellIndex].GetData(t, x, y);
	}

	public byte GetSpecial(int x, int y)
	{
		if (x < 0 || y < 0 || x >= this.width || y >= this.height)
		{
			return 0;
		}
		int cellIndex = (x >> JTerrainData.CELL_SIZE2EXP) + this.cWidth * (y >> JTerrainData.CELL_SIZE2EXP);
		x &= JTerrainData.CELL_MASK;
		y &= JTerrainData.CELL_MASK;
		return this.cells[cellIndex].GetSpecial(x, y);
	}

	public void SetHeight(int x, int y, float v)
	{
		if (x < 0 || y < 0 || x >= this.width || y >= this.height)
		{
			return;
		}
		int cellIndex = (x >> JTerrainData.CELL_SIZE2EXP) + this.cWidth * (y >> JTerrainData.CELL_SIZE2EXP);
		x &= JTerrainData.CELL_MASK;
		y &= JTerrainData.CELL_MASK;
		this.cells[cellIndex].SetHeight(x, y, v);
	}

	public void SetWaterHeight(int x, int y, float v)
	{
		if (x < 0 || y < 0 || x >= this.width || y >= this.height)
		{
			return;
		}
		int cellIndex = (x >> JTerrainData.CELL_SIZE2EXP) + this.cWidth * (y >> JTerrainData.CELL_SIZE2EXP);
		x &= JTerrainData.CELL_MASK;
		y &= JTerrainData.CELL_MASK;
		this.cells[cellIndex].SetWaterHeight(x, y, v);
	}

	public void SetAdjustedWaterHeight(int x, int y, float v)
	{
		if (x < 0 || y < 0 || x >= this.width || y >= this.height)
		{
			return;
		}
		int cellIndex = (x >> JTerrainData.CELL_SIZE2EXP) + this.cWidth * (y >> JTerrainData.CELL_SIZE2EXP);
		x &= JTerrainData.CELL_MASK;
		y &= JTerrainData.CELL_MASK;
		this.cells[cellIndex].SetAdjustedWaterHeight(x, y, v);
	}

	public void SetVegetation(int x, int y, JXVegetation vegetation, int variant)
	{
		if (x < 0 || y < 0 || x >= this.width || y >= this.height)
		{
			return;
		}
		int cellIndex = (x >> JTerrainData.CELL_SIZE2EXP) + this.cWidth * (y >> JTerrainData.CELL_SIZE2EXP);
		x &= JTerrainData.CELL_MASK;
		y &= JTerrainData.CELL_MASK;
		this.cells[cellIndex].SetVegetation(x, y, vegetation, variant);
	}

	public void SetVegetation(int x, int y, JXTerrainTile tile)
	{
		if (x < 0 || y < 0 || x >= this.width || y >= this.height)
		{
			return;
		}
		int cellIndex = (x >> JTerrainData.CELL_SIZE2EXP) + this.cWidth * (y >> JTerrainData.CELL_SIZE2EXP);
		x &= JTerrainData.CELL_MASK;
		y &= JTerrainData.CELL_MASK;
		this.cells[cellIndex].SetVegetation(x, y, tile);
	}

	public void SetData(EParamTypes t, int x, int y, byte v)
	{
		if (x < 0 || y < 0 || x >= this.width || y >= this.height)
		{
			return;
		}
		int cellIndex = (x >> JTerrainData.CELL_SIZE2EXP) + this.cWidth * (y >> JTerrainData.CELL_SIZE2EXP);
		x &= JTerrainData.CELL_MASK;
		y &= JTerrainData.CELL_MASK;
		this.cells[cellIndex].SetData(t, x, y, v);
	}

	public void SetSpecial(int x, int y, byte v, byte mask)
	{
		if (x < 0 || y < 0 || x >= this.width || y >= this.height)
		{
			return;
		}
		int cellIndex = (x >> JTerrainData.CELL_SIZE2EXP) + this.cWidth * (y >> JTerrainData.CELL_SIZE2EXP);
		x &= JTerrainData.CELL_MASK;
		y &= JTerrainData.CELL_MASK;
		this.cells[cellIndex].SetSpecial(x, y, v, mask);
	}

	public void SetSpecial(int x, int y, byte v)
	{
		if (x < 0 || y < 0 || x >= this.width || y >= this.height)
		{
			return;
		}
		int cellIndex = (x >> JTerrainData.CELL_SIZE2EXP) + this.cWidth * (y >> JTerrainData.CELL_SIZE2EXP);
		x &= JTerrainData.CELL_MASK;
		y &= JTerrainData.CELL_MASK;
		this.cells[cellIndex].SetSpecial(x, y, v);
	}

	/// <summary>
	/// Corners run from 0 to width inclusive, one more than there are points. A corner on a shared
	/// cell border is read from the cell to its right or below. Corners on the far edge go to the
	/// last cell with offset 64: with width 256, x = 256 gives cx 4, then 3, and x 0, then 64.
	/// </summary>
	public float GetCornerHeight(int x, int y)
	{
		if (x < 0 || y < 0 || x >= this.width + 1 || y >= this.height + 1)
		{
			return 0f;
		}
		int cx = x >> JTerrainData.CELL_SIZE2EXP;
		int cy = y >> JTerrainData.CELL_SIZE2EXP;
		x &= JTerrainData.CELL_MASK;
		y &= JTerrainData.CELL_MASK;
		if (cx == this.cWidth)
		{
			cx--;
			x += JTerrainData.CELL_SIZE;
		}
		if (cy == this.cHeight)
		{
			cy--;
			y += JTerrainData.CELL_SIZE;
		}
		return this.cells[cx + this.cWidth * cy].GetCornerHeight(x, y);
	}

	/// <summary>
	/// pos is in world units; dividing by HORIZONTAL_SCALE gives points, and dividing by 20 * 64 =
	/// 1280 gives the cell. For pos.x = 3000 that is cell 2 at local x 150 - 128 = 22. The cell is
	/// clamped to the grid, so positions past the edge land in an edge cell with a local coordinate
	/// below 0 or above 64.
	/// </summary>
	public JCellData.BuildingData AddBuilding(out JCellData cell, Vector3 pos, Quaternion rot, Vector3 scale, JElements.BuildingWrapper building)
	{
		int cx = Mathf.Clamp((int)(pos.x / (JTerrainData.HORIZONTAL_SCALE * JTerrainData.CELL_SIZE)), 0, this.cWidth - 1);
		int cy = Mathf.Clamp((int)(pos.z / (JTerrainData.HORIZONTAL_SCALE * JTerrainData.CELL_SIZE)), 0, this.cHeight - 1);
		pos.x = pos.x / JTerrainData.HORIZONTAL_SCALE - cx * JTerrainData.CELL_SIZE;
		pos.z = pos.z / JTerrainData.HORIZONTAL_SCALE - cy * JTerrainData.CELL_SIZE;
		cell = this.cells[cx + this.cWidth * cy];
		return cell.AddBuilding(pos, rot, scale, building);
	}

	public void SetNeedCalculateSuccession(int x, int y)
	{
		if (x < 0 || y < 0 || x >= this.width || y >= this.height)
		{
			return;
		}
		int cellIndex = (x >> JTerrainData.CELL_SIZE2EXP) + this.cWidth * (y >> JTerrainData.CELL_SIZE2EXP);
		x &= JTerrainData.CELL_MASK;
		y &= JTerrainData.CELL_MASK;
		this.cells[cellIndex].SetNeedCalculateSuccession(x, y);
	}

	public bool NeedCalculateSuccession(int x, int y)
	{
		if (x < 0 || y < 0 || x >= this.width || y >= this.height)
		{
			return false;
		}
		int cellIndex = (x >> JTerrainData.CELL_SIZE2EXP) + this.cWidth * (y >> JTerrainData.CELL_SIZE2EXP);
		x &= JTerrainData.CELL_MASK;
		y &= JTerrainData.CELL_MASK;
		return this.cells[cellIndex].NeedCalculateSuccession(x, y);
	}

	/// <summary>
	/// Takes cell indices, not points, and is not bounds-checked; GetCell below works the same way.
	/// </summary>
	public bool CellNeedsCalculateSuccession(int cx, int cy)
	{
		return this.cells[cx + this.cWidth * cy].NeedCalculateSuccession();
	}

	public void SetTarget(int index, int x, int y)
	{
		if (x < 0 || y < 0 || x >= this.width || y >= this.height)
		{
			return;
		}
		int cellIndex = (x >> JTerrainData.CELL_SIZE2EXP) + this.cWidth * (y >> JTerrainData.CELL_SIZE2EXP);
		x &= JTerrainData.CELL_MASK;
		y &= JTerrainData.CELL_MASK;
		this.cells[cellIndex].SetTarget(index, x, y);
	}

	public int GetAnimalSpecies(int x, int y, int index)
	{
		if (x < 0 || y < 0 || x >= this.width || y >= this.height)
		{
			return 0;
		}
		int cellIndex = (x >> JTerrainData.CELL_SIZE2EXP) + this.cWidth * (y >> JTerrainData.CELL_SIZE2EXP);
		x &= JTerrainData.CELL_MASK;
		y &= JTerrainData.CELL_MASK;
		return this.cells[cellIndex].GetAnimalSpeciesValue(x, y, index);
	}

	public void SetAnimalSpecies(int x, int y, int index, int v)
	{
		if (x < 0 || y < 0 || x >= this.width || y >= this.height)
		{
			return;
		}
		int cellIndex = (x >> JTerrainData.CELL_SIZE2EXP) + this.cWidth * (y >> JTerrainData.CELL_SIZE2EXP);
		x &= JTerrainData.CELL_MASK;
		y &= JTerrainData.CELL_MASK;
		this.cells[cellIndex].SetAnimalSpeciesValue(x, y, index, v);
	}

	public int GetSpecies(int x, int y, int index)
	{
		if (x < 0 || y < 0 || x >= this.width || y >= this.height)
		{
			return 0;
		}
		int cellIndex = (x >> JTerrainData.CELL_SIZE2EXP) + this.cWidth * (y >> JTerrainData.CELL_SIZE2EXP);
		x &= JTerrainData.CELL_MASK;
		y &= JTerrainData.CELL_MASK;
		return this.cells[cellIndex].GetSpeciesValue(x, y, index);
	}

	public void SetSpecies(int x, int y, int index, int v)
	{
		if (x < 0 || y < 0 || x >= this.width || y >= this.height)
		{
			return;
		}
		int cellIndex = (x >> JTerrainData.CELL_SIZE2EXP) + this.cWidth * (y >> JTerrainData.CELL_SIZE2EXP);
		x &= JTerrainData.CELL_MASK;
		y &= JTerrainData.CELL_MASK;
		this.cells[cellIndex].SetSpeciesValue(x, y, index, v);
	}

	public JCellData GetCell(int cx, int cy)
	{
		return this.cells[cx + this.cWidth * cy];
	}

	public void UpdateAdjustedWaterMap()
	{
		this.UpdateAdjustedWaterMap(0, 0, this.width - 1, this.height - 1);
	}

	/// <summary>
	/// The bounds are inclusive and clamped to the map. Each point rescans its own 13 by 13
	/// neighbourhood, so a region costs about 169 reads per point.
	/// </summary>
	public void UpdateAdjustedWaterMap(int xLow, int yLow, int xHigh, int yHigh)
	{
		xLow = Mathf.Max(0, xLow);
		yLow = Mathf.Max(0, yLow);
		xHigh = Mathf.Min(this.width - 1, xHigh);
		yHigh = Mathf.Min(this.height - 1, yHigh);
		for (int i = yLow; i <= yHigh; i++)
		{
			for (int j = xLow; j <= xHigh; j++)
			{
				this.UpdateAdjustedWaterMap(j, i);
			}
		}
	}

	/// <summary>
	/// Strength stays 0 unless the water lies below the ground. Otherwise, within RANGE, the low
	/// three bits of each special value give a level from 1 to 7. That level is worth 0.25 + 0.107
	/// * level up to distSq 2, which covers the point and its eight neighbours. Further out it
	/// falls off by 3^sqrt(distSq - 2) until distSq reaches 36. The strongest contribution wins.
	/// Worked example: level 4 at distance (2, 0) gives 0.678 / 3^1.414, about 0.143.
	/// </summary>
	public void UpdateAdjustedWaterMap(int xc, int yc)
	{
		int xLow = Mathf.Max(0, xc - JTerrainData.RANGE);
		int yLow = Mathf.Max(0, yc - JTerrainData.RANGE);
		int xHigh = Mathf.Min(this.width - 1, xc + JTerrainData.RANGE);
		int yHigh = Mathf.Min(this.height - 1, yc + JTerrainData.RANGE);
		float strength = 0f;
		float waterHeight = this.GetWaterHeight(xc, yc);
		float height = this.GetHeight(xc, yc);
		if (waterHeight < height)
		{
			for (int i = yLow; i <= yHigh; i++)
			{
				for (int j = xLow; j <= xHigh; j++)
				{
					int level = this.GetSpecial(j, i) & 7;
					if (level != 0)
					{
						int distSq = (j - xc) * (j - xc) + (i - yc) * (i - yc);
						if (distSq <= 2)
						{
							strength = Mathf.Max(strength, 0.25f + level * 0.107f);
						}
						else if (distSq < 36)
						{
							float dist = Mathf.Sqrt(distSq - 2);
							strength = Mathf.Max(strength, (0.25f + level * 0.107f) / Mathf.Pow(3f, dist));
						}
					}
				}
			}
		}
		strength = Mathf.Clamp01(strength);
		// Strength 0 to 1 is stored as a byte; 0.678 becomes 255 * 0.678 = 172.9, which truncates
		// to 172.
		this.SetData(EParamTypes.Sloot, xc, yc, (byte)(255f * strength));
		if (strength > 0f)
		{
			// The adjusted water sits at least 1.25 + 0.2 * strength below the ground, or at the
			// raw water height if that is lower. For example, ground 10 and strength 0.5 give
			// min(water, 8.65).
			float v = Mathf.Min(waterHeight, height - 1.25f - 0.2f * strength);
			this.SetAdjustedWaterHeight(xc, yc, v);
		}
		else
		{
			this.SetAdjustedWaterHeight(xc, yc, waterHeight);
		}
	}

	public void MakeEmptyCells()
	{
		foreach (JCellData jcellData in this.cells)
		{
			jcellData.InitNoData();
		}
	}

	/// <summary>
	/// Shifting by CELL_SIZE2EXP divides by 64 and masking with CELL_MASK (63) takes the remainder,
	/// so CELL_SIZE must stay 2 to the power CELL_SIZE2EXP.
	/// </summary>
	public const int CELL_SIZE2EXP = 6;

	public const int CELL_SIZE = 64;

	public const int CELL_MASK = JTerrainData.CELL_SIZE - 1;

	public const int MIN_SIZE = 128;

	public const float VERTICAL_SCALE = 400f;

	/// <summary>
	/// World units per map point, as used by AddBuilding.
	/// </summary>
	public const float HORIZONTAL_SCALE = 20f;

	/// <summary>
	/// Half the width of the square neighbourhood scanned for each point in UpdateAdjustedWaterMap.
	/// </summary>
	private const int RANGE = 6;

	public JCellData[] cells;

	public JRoadMgr roads;

	public int width;

	public int height;

	public int cWidth;

	public int cHeight;

	public JScenario scenario;

	/// <summary>
	/// x and y are in-cell coordinates from 0 to 63, with x the column.
	/// </summary>
	public delegate void DProcessCellData(JCellData cell, int x, int y, object extra);
}
