/*
 * Exercises terrain data, area maps, the vegetation file and JUtil helpers against copies of the
 * Sample scenario. CopySample gives a test its own scenario folder by pointing the global
 * JConfig.scenariosPath at a new temp folder, and Load loads from there, adding game-mode progress
 * and setting JGameControl.scenario. InDutch runs code under a decimal-comma culture, and Collect
 * records each point a per-cell visitor receives as "cellX,cellY:x,y:extra". The assertions show
 * 64-tile cells on a 128-tile sample: terrain point (70,10) is tile (6,10) of cell (1,0), held in
 * cells[1], and (10,100) is tile (10,36) of cell (0,1).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;
using Xunit;

public class DataTests
{
	static readonly char sep = Path.DirectorySeparatorChar;

	// Copies the sample's files into a new scenarios folder under the given name, makes it the
	// scenarios folder and returns the scenario's folder (ending with a separator).
	static string CopySample(string name)
	{
		string root = TestScene.TempFolder();
		string dir = root + name + sep;
		Directory.CreateDirectory(dir);
		foreach (string file in Directory.GetFiles(Path.Combine(TestScene.root, "scenarios", "Sample")))
			File.Copy(file, dir + Path.GetFileName(file));
		// This is left set after the test, so later Load calls by name read from this folder until
		// the next CopySample.
		JConfig.scenariosPath = root;
		return dir;
	}

	static JScenario Load(string name, bool gameMode)
	{
		JScenario scenario = JScenario.Load(name, null, gameMode, false);
		// Only game mode gets progress, which is where the measure and inventarisation maps come
		// from.
		if (gameMode)
			scenario.progress = new JScenarioProgress(scenario);
		JGameControl.scenario = scenario;
		return scenario;
	}

	// Runs the action under a culture with a decimal comma.
	static void InDutch(Action action)
	{
		CultureInfo culture = CultureInfo.CurrentCulture;
		// nl-NL writes decimals with a comma, so any number text that follows the current culture
		// differs from '.' text under it.
		CultureInfo.CurrentCulture = new CultureInfo("nl-NL");
		try
		{
			action();
		}
		finally
		{
			CultureInfo.CurrentCulture = culture;
		}
	}

	static List<string> Collect(Action<JTerrainData.DProcessCellData> process)
	{
		List<string> points = new List<string>();
		// Points are kept in the order the visitor receives them; extra is whatever the Process
		// call passed on.
		process((cell, x, y, extra) => points.Add(cell.xIndex + "," + cell.yIndex + ":" + x + "," + y + ":" + extra));
		return points;
	}

	[Fact]
	public void SettersSplitPointsOverCellsAndKeepBordersSeamless()
	{
		JTerrainData d = TestScene.LoadSample(false).data;
		d.SetHeight(70, 10, 12.5f);
		Assert.Equal(12.5f, d.GetHeight(70, 10));
		// cells[1] holds (70,10) as its tile (6,10); cell 0's tile (6,10) is a different point and
		// must keep its old height.
		Assert.Equal(12.5f, d.cells[1].GetHeight(6, 10));
		Assert.NotEqual(12.5f, d.cells[0].GetHeight(6, 10));
		// Points off the terrain are ignored by setters and read as empty.
		d.SetHeight(128, 0, 99f);
		// 128 is one past the last column, so the write goes nowhere.
		Assert.Equal(0f, d.GetHeight(128, 0));
		Assert.Equal(0f, d.GetHeight(-1, 5));
		Assert.Null(d.GetVegetation(5, 128));
		// A border point is copied into the neighbour, so the shared corner stays the same.
		float before = d.cells[1].GetCornerHeight(0, 20);
		// Column 63 is cell 0's last tile. Its far corner line is index 64 in cell 0 and index 0
		// in cell 1, and both copies must change together.
		d.SetHeight(63, 20, 30f);
		Assert.NotEqual(before, d.cells[1].GetCornerHeight(0, 20));
		Assert.Equal(d.cells[0].GetCornerHeight(64, 20), d.cells[1].GetCornerHeight(0, 20));
		// The mask keeps the other special bits.
		d.SetSpecial(30, 50, 0x13);
		// Mask 7 clears the low three bits of 0x13 (10011 becomes 10000) and 4 (100) fills them,
		// giving 0x14 (10100).
		d.SetSpecial(30, 50, 4, 7);
		Assert.Equal(0x14, d.GetSpecial(30, 50));
		// A zero value does not create a parameter layer.
		d.SetData(EParamTypes.Extra1, 30, 50, 0);
		Assert.False(d.cells[0].HasParameterType(EParamTypes.Extra1));
		d.SetData(EParamTypes.Extra1, 30, 50, 9);
		Assert.Equal(9, d.GetData(EParamTypes.Extra1, 30, 50));
		// A negative variant picks tile 1 of two.
		JXVegetation heath = d.scenario.successions[0].vegetation[1];
		d.SetVegetation(100, 100, heath, -1);
		int variant;
		Assert.Same(heath, d.GetVegetation(100, 100, out variant));
		Assert.Equal(1, variant);
	}

	[Fact]
	public void TargetsAreSetOnSuccessionPointsOnlyAndProcessedPerCell()
	{
		JTerrainData d = TestScene.LoadSample(false).data;
		d.SetTarget(3, 70, 10);
		d.SetTarget(3, 10, 100);
		d.SetTarget(3, 2, 60); // x < 8 lies outside the succession area
		Assert.True(d.CheckTargetMapAt(3, 70, 10));
		Assert.True(d.CheckTargetMapAt(3, 10, 100));
		Assert.False(d.CheckTargetMapAt(3, 2, 60));
		Assert.False(d.CheckTargetMapAt(3, 71, 10));
		Assert.False(d.CheckTargetMapAt(3, 70, 11));
		Assert.False(d.CheckTargetMapAt(4, 70, 10));
		List<string> points = Collect(f => d.ProcessTargetArea(3, f, "x"));
		// Each target comes out once, in local tiles, with cell (1,0) before cell (0,1); the
		// rejected (2,60) and the unset neighbours are absent.
		Assert.Equal(new[] { "1,0:6,10:x", "0,1:10,36:x" }, points);
	}

	[Fact]
	public void TargetAreaMeasureAndResearchOnlyVisitPointsWithThatValue()
	{
		JScenario s = TestScene.LoadSample(true);
		JTerrainData d = s.data;
		// (70,10) and (75,12) are tiles (6,10) and (11,12) of cell (1,0); (10,100) and (12,104)
		// are tiles (10,36) and (12,40) of cell (0,1).
		foreach (int[] p in new[] { new[] { 70, 10 }, new[] { 75, 12 }, new[] { 10, 100 }, new[] { 12, 104 } })
			d.SetTarget(3, p[0], p[1]);
		// Only targets whose map value is the action's (or research's) low nibble are visited.
		JMeasureMap mowing = s.progress.GetMeasureMap(EActionTypes.MaaienZomerAfvoeren);
		mowing.GetCell(1, 0).Set(6, 10, (int)EActionTypes.MaaienZomerAfvoeren & 15);
		// (75,12) gets another mowing action's nibble and is expected to be skipped.
		mowing.GetCell(1, 0).Set(11, 12, (int)EActionTypes.MaaienZomerNajaarAfvoeren & 15);
		Assert.Equal(new[] { "1,0:6,10:" }, Collect(f => d.ProcessTargetAreaMeasure(3, EActionTypes.MaaienZomerAfvoeren, f, "")));
		JInventarisationMap survey = s.progress.GetInventarisationMap();
		survey.GetCell(0, 1).Set(10, 36, (int)EResearchTypes.DierInventarisatie1 & 15);
		// BodemSamenstelling is stored unmasked, and (12,104) is expected to be skipped.
		survey.GetCell(0, 1).Set(12, 40, (int)EResearchTypes.BodemSamenstelling);
		Assert.Equal(new[] { "0,1:10,36:" }, Collect(f => d.ProcessTargetAreaResearch(3, EResearchTypes.DierInventarisatie1, f, "")));
		// Outside game mode nothing is visited.
		JTerrainData editor = TestScene.LoadSample(false).data;
		editor.SetTarget(3, 70, 10);
		Assert.Empty(Collect(f => editor.ProcessTargetAreaMeasure(3, EActionTypes.MaaienZomerAfvoeren, f, "")));
		Assert.Empty(Collect(f => editor.ProcessTargetAreaResearch(3, EResearchTypes.Inventarisatie2, f, "")));
	}

	[Fact]
	public void ResizeKeepsTheBlockAndMovesRoads()
	{
		string dir = CopySample("Big");
		// Road points are x,y,z triples joined by '|', the format V3AToStr writes.
		File.WriteAllText(dir + "roads.xml", "<roads><road points=\"70,1,70|100,2,120\"/><road points=\"80,0,10|90,0,80\"/></roads>");
		JTerrainData d = Load("Big", false).data;
		float h = d.GetHeight(70, 100);
		// An edit not yet saved survives the resize.
		d.SetHeight(71, 100, 42f);
		// The reads below show the map shrinking from 128 to 64 tiles and kept points moving back
		// 64 tiles on both axes, so the edit at (71,100) is found at (7,36).
		d.Resize(1, 1, 1, 1);
		Assert.Equal(42f, d.GetHeight(7, 36));
		Assert.Equal(64, d.width);
		Assert.Equal(64, d.height);
		Assert.Equal(h, d.GetHeight(6, 36));
		Assert.Equal(0, d.cells[0].xIndex);
		Assert.Equal(0, d.cells[0].yIndex);
		string saved = CopySample("Small");
		d.Save(saved, true);
		// The road that started at z = 10 is dropped, the other moves 64 tiles both ways.
		string roads = File.ReadAllText(saved + "roads.xml");
		// x and z lose 64 while y is kept: 70,1,70 becomes 6,1,6 and 100,2,120 becomes 36,2,56.
		Assert.Contains("points=\"6,1,6|36,2,56\"", roads);
		// Shifted the same way, the second road would begin with x 16, so this checks that it is
		// not written.
		Assert.DoesNotContain("road points=\"16,", roads);
		JTerrainData r = Load("Small", false).data;
		Assert.Equal(64, r.width);
		Assert.Equal(h, r.GetHeight(6, 36));
	}

	[Fact]
	public void RemoveUnusedParametersKeepsOnlySuccessionPoints()
	{
		JTerrainData d = TestScene.LoadSample(false).data;
		byte inside = d.GetData(EParamTypes.VoedselRijkdom, 20, 60);
		// (2,60) lies outside the succession area (x < 8) but starts with a nutrient value, while
		// (20,60) lies inside.
		Assert.NotEqual(0, d.GetData(EParamTypes.VoedselRijkdom, 2, 60));
		d.SetData(EParamTypes.Extra1, 2, 60, 5);
		// cells[3] no longer needs succession anywhere, so all of its parameters count as unused.
		d.cells[3].ClearNeedCalculateSuccession();
		d.RemoveUnusedParameters();
		Assert.Equal(0, d.GetData(EParamTypes.VoedselRijkdom, 2, 60));
		Assert.Equal(inside, d.GetData(EParamTypes.VoedselRijkdom, 20, 60));
		// Extra1 was set only at the outside point, so cell 0 loses the whole layer.
		Assert.False(d.cells[0].HasParameterType(EParamTypes.Extra1));
		// A cell without succession loses every parameter.
		Assert.False(d.cells[3].HasParameterType(EParamTypes.PH));
		Assert.True(d.cells[0].HasParameterType(EParamTypes.PH));
		d.ClearParamType(EParamTypes.Klei);
		foreach (JCellData cell in d.cells)
			Assert.False(cell.HasParameterType(EParamTypes.Klei));
		// ClearParamType removes only that one layer, so Zand stays in cells[1].
		Assert.True(d.cells[1].HasParameterType(EParamTypes.Zand));
	}

	[Fact]
	public void DitchLowersAdjustedWaterAroundIt()
	{
		JTerrainData d = TestScene.LoadSample(false).data;
		// The ditch point (100,100) gets special bits 7 under mask 7 and water 0.5 below its
		// ground.
		d.SetSpecial(100, 100, 7, 7);
		d.SetWaterHeight(100, 100, d.GetHeight(100, 100) - 0.5f);
		// (99,100) gets water above its ground, which makes it a flooded point.
		d.SetWaterHeight(99, 100, d.GetHeight(99, 100) + 1f);
		float low = d.GetHeight(100, 102) - 10f;
		d.SetWaterHeight(100, 102, low);
		d.UpdateAdjustedWaterMap(90, 90, 110, 110);
		// Level 7 gives strength 0.999 up to distance sqrt(2), divided by 3^sqrt(d² - 2) beyond.
		Assert.Equal(254, d.GetData(EParamTypes.Sloot, 100, 100));
		Assert.Equal(254, d.GetData(EParamTypes.Sloot, 101, 101));
		// At distance 2, 3^sqrt(4 - 2) ≈ 4.73 and 0.999 / 4.73 ≈ 0.211, which times 255 is about
		// 53.9 and is stored as 53, just as 0.999 is stored as 254. At distance 6, 3^sqrt(34) ≈
		// 605 leaves less than 1.
		Assert.Equal(53, d.GetData(EParamTypes.Sloot, 102, 100));
		Assert.Equal(0, d.GetData(EParamTypes.Sloot, 106, 100));
		// At the ditch itself the adjusted level is ground minus 1.25 minus 0.2 times the
		// strength, compared to 4 decimals.
		Assert.Equal(d.GetHeight(100, 100) - 1.25f - 0.2f * 0.999f, d.GetAdjustedWaterHeight(100, 100), 4);
		Assert.Equal(d.GetWaterHeight(106, 100), d.GetAdjustedWaterHeight(106, 100));
		// Flooded points are left alone and water is never raised.
		Assert.Equal(0, d.GetData(EParamTypes.Sloot, 99, 100));
		Assert.Equal(d.GetWaterHeight(99, 100), d.GetAdjustedWaterHeight(99, 100));
		Assert.Equal(53, d.GetData(EParamTypes.Sloot, 100, 102));
		// (100,102) still gets strength 53, but its water, 10 below ground, is already lower than
		// the ditch would make it, so it stays.
		Assert.Equal(low, d.GetAdjustedWaterHeight(100, 102));
	}

	[Fact]
	public void SavedTerrainCellsAndRoadsLoadBack()
	{
		string dir = CopySample("Edit");
		File.WriteAllText(dir + "roads.xml", "<roads><road points=\"70,1,10|100,2,60\"/></roads>");
		JScenario s = Load("Edit", false);
		JTerrainData d = s.data;
		byte nutrients = d.GetData(EParamTypes.VoedselRijkdom, 20, 60);
		d.SetHeight(70, 10, 12.5f);
		d.SetWaterHeight(70, 10, 11f);
		d.SetSpecial(30, 50, 5);
		d.SetData(EParamTypes.Extra2, 100, 100, 77);
		d.SetVegetation(100, 100, s.successions[0].vegetation[3], 1);
		d.SetNeedCalculateSuccession(2, 60);
		// Target 3 and the succession flag are set at (2,60), outside the succession area, and
		// cells[1] is cleared before saving.
		d.SetTarget(3, 2, 60);
		d.cells[1].ClearNeedCalculateSuccession();
		string saved = CopySample("Saved");
		// The folder is passed without a trailing separator, unlike in the resize test, so both
		// forms are covered.
		d.Save(saved.TrimEnd(sep), true);
		JScenario rs = Load("Saved", false);
		JTerrainData r = rs.data;
		Assert.Equal(12.5f, r.GetHeight(70, 10));
		// A cell set up from its modus byte reads its file.
		Assert.Equal(12.5f, JCellData.SetupCell(rs, r.cells[1].GetModus(), 1, 0).GetHeight(6, 10));
		Assert.Equal(11f, r.GetWaterHeight(70, 10));
		Assert.Equal(5, r.GetSpecial(30, 50));
		Assert.Equal(77, r.GetData(EParamTypes.Extra2, 100, 100));
		Assert.Equal(nutrients, r.GetData(EParamTypes.VoedselRijkdom, 20, 60));
		int variant;
		Assert.Equal("Bos", r.GetVegetation(100, 100, out variant).name);
		// vegetation[3] of succession 0 is the sample's "Bos", saved with variant 1.
		Assert.Equal(1, variant);
		Assert.True(r.NeedCalculateSuccession(2, 60));
		// One cleared point is a change, so the cell keeps it rather than reloading its file.
		r.cells[0].ClearNeedCalculateSuccession(2, 60);
		r.cells[0].TryRelease();
		Assert.False(r.NeedCalculateSuccession(2, 60));
		Assert.True(r.CheckTargetMapAt(3, 2, 60));
		// Cell 1, cleared before saving, is the one whose modus byte differs, and (70,10) lies in
		// it.
		Assert.Equal(new byte[] { 17, 1, 17, 17 }, Array.ConvertAll(r.cells, c => c.GetModus()));
		Assert.False(r.NeedCalculateSuccession(70, 10));
		// No resize happened, so the roads file is written back as it was.
		Assert.Contains("points=\"70,1,10|100,2,60\"", File.ReadAllText(saved + "roads.xml"));
	}

	[Fact]
	public void BadSizesWrongVersionsAndBrokenCellFilesAreReported()
	{
		JScenario s = TestScene.LoadSample(false);
		float height = s.data.GetHeight(70, 10);
		Assert.Contains("dividable by 64", Assert.Throws<Exception>(() => new JTerrainData(s, 100, 128)).Message);
		// 100 is not a multiple of 64, and a size of 64 is below the minimum of 128.
		Assert.Contains("at least 128", Assert.Throws<Exception>(() => new JTerrainData(s, 128, 64)).Message);
		string dir = CopySample("Broken");
		// File names follow the reads below: cell0101 is cell (1,1), read through (100,100);
		// cell0001 is cell (0,1), read through (10,100); cell0100 is cell (1,0), read through
		// (70,10).
		File.Delete(dir + "cell0101.dat");
		using (FileStream f = new FileStream(dir + "cell0001.dat", FileMode.Open))
			f.WriteByte(2);
		using (BinaryWriter w = new BinaryWriter(new FileStream(dir + "cell0100.dat", FileMode.Append)))
		{
			w.Write("bogus");
			w.Write(3);
			w.Write(new byte[] { 1, 2, 3 });
		}
		// Loading still succeeds because each cell file is read when one of its points is first
		// read, which is why the errors come from GetHeight.
		JTerrainData d = Load("Broken", false).data;
		TextWriter console = Console.Error;
		StringWriter errors = new StringWriter();
		// Messages logged while cells load are captured from Console.Error, so the reads that
		// trigger them stay inside the try.
		Console.SetError(errors);
		try
		{
			Assert.Equal(height, d.GetHeight(70, 10));
			Assert.Equal(0f, d.GetHeight(100, 100));
		}
		finally
		{
			Console.SetError(console);
		}
		Assert.Contains("Unknown type 'bogus'", errors.ToString());
		Assert.Contains("No file for cell 1, 1", errors.ToString());
		Assert.Contains("Wrong version for cell0001.dat", Assert.Throws<Exception>(() => d.GetHeight(10, 100)).Message);
		// A failed load leaves the cell free to be loaded again.
		Assert.Contains("Wrong version for cell0001.dat", Assert.Throws<Exception>(() => d.GetHeight(10, 100)).Message);
		using (FileStream f = new FileStream(dir + "terrain.dat", FileMode.Open))
			f.WriteByte(2);
		Assert.Contains("Wrong version", Assert.Throws<Exception>(() => Load("Broken", false)).Message);
	}

	/// <summary>
	/// Flattens every succession into one line per item so a save and a load can be compared as a
	/// single string; "R" prints chances exactly.
	/// </summary>
	static string Describe(JXSuccession[] successions)
	{
		StringBuilder b = new StringBuilder();
		foreach (JXSuccession succ in successions)
		{
			b.Append("S " + succ.index + " " + succ.name + "\n");
			foreach (JXVegetation v in succ.vegetation)
			{
				b.Append(" V " + v.index + " " + v.name + " " + v.colour + " " + v.isStable + " m " + string.Join(",", v.acceptableMeasures) + "\n");
				foreach (JXVegetation.NewParam p in v.newParams)
					b.Append("  P " + p.type + " " + p.minRange + " " + p.maxRange + "\n");
				foreach (JXVegetation.Step st in v.steps)
				{
					b.Append("  St " + st.action + " " + st.chance.ToString("R") + " " + st.newVegetation + "\n");
					foreach (JXVegetation.ParamCondition c in st.conditions)
						b.Append("   C " + c.type + " " + c.minRange + " " + c.maxRange + "\n");
				}
				foreach (JXVegetation.ParamChange ch in v.changes)
				{
					b.Append("  Ch " + ch.action + " " + ch.chance.ToString("R") + "\n");
					foreach (JXVegetation.ParamDelta dl in ch.deltas)
						b.Append("   D " + dl.type + " " + dl.delta + " " + dl.minRange + " " + dl.maxRange + "\n");
				}
				foreach (JXTerrainTile t in v.tiles)
				{
					b.Append("  T " + t.index + " " + t.am0 + " " + t.am1 + " " + t.am2 + " d " + string.Join(",", t.detailCounts) + " l " + string.Join(",", t.extraLayers) + "\n");
					foreach (JXTerrainTileTreeData tr in t.trees)
						b.Append("   Tr " + tr.GetName() + " " + tr.x + " " + tr.y + " " + tr.r + " " + tr.minHeight + " " + tr.maxHeight + " " + tr.minWidthVariance + " " + tr.maxWidthVariance + " " + tr.colorFrom + " " + tr.colorTo + "\n");
					foreach (JXTerrainTileObjectData o in t.objects)
						b.Append("   O " + o.GetName() + " " + o.x + " " + o.y + " " + o.r + " " + o.angle + " " + o.minHeight + " " + o.maxHeight + " " + o.minWidthVariance + " " + o.maxWidthVariance + "\n");
				}
			}
		}
		return b.ToString();
	}

	[Fact]
	public void SuccessionsFileSavesAndLoadsTheSameSuccessions()
	{
		JElements previous = JElements.self;
		try
		{
			TestScene.Add<JElements>(e =>
			{
				// Two of each prototype are given, so the index 1 used by the tile below names a
				// real entry.
				e.treePrototypes = new[] { new GameObject("Eik"), new GameObject("Berk") };
				e.objectPrefabs = new[] { new GameObject("Steen"), new GameObject("Paal") };
				e.detailPrototypes = new[] { new DetailPrototype { prototype = new GameObject("Gras") }, new DetailPrototype { prototype = new GameObject("Riet") } };
				e.layerPrototypes = new[] { new JXTEExtraTileLayerPrototype { material = new Material { name = "Zand" } }, new JXTEExtraTileLayerPrototype { material = new Material { name = "Modder" } } };
			});
			string dir = CopySample("Veg");
			JScenario s = null;
			// The scenario is loaded under a decimal-comma culture, so its numbers must be parsed
			// independently of the culture.
			InDutch(() => s = Load("Veg", false));
			JXTerrainTile tile = s.successions[1].vegetation[2].tiles[1];
			tile.trees = new[] { new JXTerrainTileTreeData { prototypeIndex = 1, x = 0.25f, y = 0.5f, r = 0.1f, minHeight = 1f, maxHeight = 2.5f, minWidthVariance = 0.5f, maxWidthVariance = 0.75f, colorFrom = new Color(0.1f, 0.2f, 0.3f, 1f), colorTo = new Color(0.4f, 0.5f, 0.6f, 0.7f) } };
			tile.objects = new[] { new JXTerrainTileObjectData { index = 1, x = 0.3f, y = 0.6f, r = 0.2f, angle = 45f, minHeight = 1f, maxHeight = 3f, minWidthVariance = 0.1f, maxWidthVariance = 0.2f } };
			tile.detailCounts = new[] { 0, 4 };
			tile.extraLayers = new[] { 1 };
			// A delta's range is changed so the saved file must carry new values; the expected
			// line ends with "D VoedselRijkdom -60 10 200".
			JXVegetation.ParamDelta delta = s.successions[0].vegetation[1].changes[0].deltas[0];
			delta.minRange = 10;
			delta.maxRange = 200;
			string before = Describe(s.successions);
			// The sample's own content, as elements.xml gives it.
			Assert.Contains(" V 0 Grasland RGBA(168, 208, 96, 255) False m MaaienZomerAfvoeren,PlaggenDreggen\n  St GeenActie 0.3 1\n   C VoedselRijkdom 0 100\n", before);
			Assert.Contains("   C VoedselRijkdom 101 255\n", before);
			Assert.Contains(" V 3 Bos RGBA(47, 95, 47, 255) True m Kappen\n  P AanwezigheidDoodHout 100 200\n  St Kappen 1 0\n", before);
			Assert.Contains("  Ch PlaggenDreggen 1\n   D VoedselRijkdom -60 10 200\n", before);
			InDutch(() => JVegetationFile.Save(dir.TrimEnd(sep), s));
			JXSuccession[] loaded = JVegetationFile.Load(s);
			// The loaded successions must describe identically, including the edited tile and
			// delta.
			Assert.Equal(before, Describe(loaded));
			JXVegetation carr = loaded[1].vegetation[2];
			Assert.Same(loaded[1], carr.succession);
			// Loading also links each vegetation back to its succession and each tile back to its
			// vegetation.
			Assert.Same(carr, carr.tiles[1].vegetation);
			// Saved elsewhere, the icons go beside that elements.xml.
			string other = TestScene.TempFolder();
			JConfig.LOAD_THUMBNAILS = true;
			// Icons are written only with LOAD_THUMBNAILS on, and here they go into the new
			// folder.
			JVegetationFile.Save(other.TrimEnd(sep), s);
			Assert.True(File.Exists(other + "icons.dat"));
			Assert.False(File.Exists(dir + "icons.dat"));
		}
		finally
		{
			JElements.self = previous;
			JConfig.LOAD_THUMBNAILS = false;
		}
	}

	[Fact]
	public void ResultMapProductKeepsOnlyTheTargetArea()
	{
		JScenario s = TestScene.LoadSample(false);
		s.data.SetTarget(3, 70, 10);
		s.data.SetTarget(3, 10, 100);
		JInventarisationResultMap map = new JInventarisationResultMap(s, EResearchTypes.Inventarisatie1, 2010);
		map.GetCell(1, 0).Set(6, 10, 5);
		map.GetCell(1, 0).Set(7, 10, 6);
		map.GetCell(0, 1).Set(10, 36, 7);
		map.GetCell(1, 1).Set(0, 0, 9);
		// Only target 3's points survive: (6,10) of cell (1,0) and (10,36) of cell (0,1). (7,10)
		// and cell (1,1) come out 0, while the source map keeps its 9.
		JInventarisationResultMap product = map.ProductOfTargetMap(s, 3);
		Assert.Equal(EResearchTypes.Inventarisatie1, product.researchType);
		Assert.Equal(2010, product.year);
		Assert.Equal(5, product.GetCell(1, 0).Get(6, 10));
		Assert.Equal(0, product.GetCell(1, 0).Get(7, 10));
		Assert.Equal(7, product.GetCell(0, 1).Get(10, 36));
		Assert.Equal(0, product.GetCell(1, 1).Get(0, 0));
		Assert.Equal(9, map.GetCell(1, 1).Get(0, 0));
	}

	[Fact]
	public void ResultMapCopyIntoRefusesAnotherTypeOrYear()
	{
		JScenario s = TestScene.LoadSample(false);
		JInventarisationResultMap map = new JInventarisationResultMap(s, EResearchTypes.Inventarisatie1, 2010);
		map.GetCell(1, 1).Set(3, 4, 8);
		// These are refused: a map of another class, another year and another research type.
		Assert.Contains("not a JInventarisationResultMap", Assert.Throws<Exception>(() => map.CopyInto(new JInventarisationMap(s), false)).Message);
		Assert.Contains("mismatch", Assert.Throws<Exception>(() => map.CopyInto(new JInventarisationResultMap(s, EResearchTypes.Inventarisatie1, 2011), false)).Message);
		Assert.Contains("mismatch", Assert.Throws<Exception>(() => map.CopyInto(new JInventarisationResultMap(s, EResearchTypes.Inventarisatie2, 2010), false)).Message);
		JInventarisationResultMap target = new JInventarisationResultMap(s, EResearchTypes.Inventarisatie1, 2010);
		map.CopyInto(target, false);
		Assert.Equal(8, target.GetCell(1, 1).Get(3, 4));
		map.GetCell(1, 1).Set(3, 4, 2);
		// The target keeps 8 after the source changes, so the values were copied, not shared.
		Assert.Equal(8, target.GetCell(1, 1).Get(3, 4));
	}

	[Fact]
	public void UtilConversionsAreInversePairs()
	{
		Vector3 v = new Vector3(1.5f, -2.25f, 300f);
		InDutch(() =>
		{
			// The vector is written with '.' and ',' even under nl-NL and reads back to the same
			// vector.
			Assert.Equal("1.5,-2.25,300", JUtil.V3ToStr(v));
			Assert.Equal(v, JUtil.StrToV3(JUtil.V3ToStr(v)));
		});
		// A fourth component is ignored, and fewer than three throws.
		Assert.Equal(new Vector3(1f, 2f, 3f), JUtil.StrToV3("1,2,3,4"));
		Assert.Throws<IndexOutOfRangeException>(() => JUtil.StrToV3("1,2"));
		Vector3[] a = { v, new Vector3(0f, 1f, 2f) };
		Assert.Equal("1.5,-2.25,300|0,1,2", JUtil.V3AToStr(a));
		Assert.Equal(a, JUtil.StrToV3A(JUtil.V3AToStr(a)));
		Assert.Equal(string.Empty, JUtil.V3AToStr(new Vector3[0]));
		// An empty array writes an empty string, which does not parse back.
		Assert.Throws<FormatException>(() => JUtil.StrToV3A(""));
		byte[] bytes = { 0, 7, 255 };
		Assert.Equal("0|7|255", JUtil.BAToStr(bytes));
		Assert.Equal(bytes, JUtil.StrToBA(JUtil.BAToStr(bytes)));
		// 300 does not fit in a byte and wraps to 300 - 256 = 44.
		Assert.Equal(new byte[] { 44 }, JUtil.StrToBA("300"));
	}

	[Fact]
	public void UtilRandomRangesStayWithinBounds()
	{
		System.Random rnd = new System.Random(7);
		HashSet<int> ints = new HashSet<int>();
		float low = 2f, high = 1.5f;
		for (int i = 0; i < 500; i++)
		{
			// The int upper bound is exclusive, so only -2 to 2 are expected.
			ints.Add(JUtil.RndRange(ref rnd, -2, 3));
			float f = JUtil.RndRange(ref rnd, 1.5f, 2f);
			Assert.InRange(f, 1.5f, 2f);
			Assert.NotEqual(2f, f);
			low = Math.Min(low, f);
			high = Math.Max(high, f);
			Color c = JUtil.RndRange(ref rnd, new Color(0f, 1f, 0.2f, 0f), new Color(1f, 1f, 0.4f, 0.5f));
			Assert.Equal(1f, c.g);
			Assert.InRange(c.b, 0.2f, 0.4f);
			Assert.InRange(c.a, 0f, 0.5f);
		}
		// The draws must come within 0.05 of both bounds.
		Assert.True(low < 1.55f && high > 1.95f);
		Assert.Equal(new SortedSet<int> { -2, -1, 0, 1, 2 }, new SortedSet<int>(ints));
		// An empty int range throws instead of returning 4.
		Assert.Throws<DivideByZeroException>(() => JUtil.RndRange(ref rnd, 4, 4));
	}
}
