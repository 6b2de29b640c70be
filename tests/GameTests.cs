/*
 * Exercises the game on the sample scenario through TestScene. It covers starting a new game or a
 * savegame with JGameControl, running years with JDoSuccession, charging measures, weirs and
 * research, spreading species and nests, saving and reloading progress with terrain data, and
 * running scenario game rules at their events. The helpers paint and read measure maps and
 * scenario parameters by map coordinate. Most tests start from NewGame, change progress or data,
 * call TestScene.RunYear and compare budget, vegetation, maps and script globals with what the
 * sample scenario yields. Every save writes progress and terrain data into one folder before
 * loading it back.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

// The game on the sample scenario: starting, ending years, saving, costs and the encyclopedia.
public class GameTests
{
	/// <summary>
	/// Shorthands for the three measures the tests paint. After Paint they read back as 1 for
	/// PLAGGEN and KAPPEN and 3 for MAAIEN, as the asserts show.
	/// </summary>
	private const EActionTypes PLAGGEN = EActionTypes.PlaggenDreggen;
	private const EActionTypes MAAIEN = EActionTypes.MaaienZomerAfvoeren;
	private const EActionTypes KAPPEN = EActionTypes.Kappen;

	/// <summary>
	/// A game-mode sample with a JDoSuccession added, which the year needs: SecondStartIsRefused
	/// shows that StartSuccession returns false while no JDoSuccession exists.
	/// </summary>
	private static JScenario NewGame()
	{
		JScenario scenario = TestScene.LoadSample(true);
		TestScene.Add<JDoSuccession>();
		return scenario;
	}

	/// <summary>
	/// Writes the measure's low four bits into its map at map point (x, y). x / 64 and y / 64 pick
	/// the cell and x % 64 and y % 64 the square inside it, so (110, 100) lands in cell (1, 1) at
	/// (46, 36).
	/// </summary>
	private static void Paint(JScenarioProgress progress, EActionTypes action, int x, int y)
	{
		progress.GetMeasureMap(action).GetCell(x / 64, y / 64).Set(x % 64, y % 64, (int)action & 15);
	}

	/// <summary>
	/// Reads back what Paint wrote, using the same cell split; 0 means the measure is no longer on
	/// that square.
	/// </summary>
	private static int Painted(JScenarioProgress progress, EActionTypes action, int x, int y)
	{
		return progress.GetMeasureMap(action).GetCell(x / 64, y / 64).Get(x % 64, y % 64);
	}

	/// <summary>
	/// Builds a point with one measurement per given type, each dated to the current progress year,
	/// and registers it with the progress. The point is returned so tests can read the messages the
	/// year writes into it.
	/// </summary>
	private static JResearchPoint AddPoint(JScenarioProgress progress, int x, int y, params EResearchTypes[] types)
	{
		JResearchPoint point = new JResearchPoint();
		point.x = x;
		point.y = y;
		foreach (EResearchTypes type in types)
		{
			JResearchPoint.Measurement measurement = new JResearchPoint.Measurement();
			measurement.researchType = type;
			measurement.year = progress.year;
			point.measurements.Add(measurement);
		}
		progress.AddResearchPoint(point);
		return point;
	}

	/// <summary>
	/// The weirs are the objects of the Object1 action's group; the tests place and remove indexes
	/// 0 and 1.
	/// </summary>
	private static JScenario.ActionObject[] Weirs(JScenario scenario)
	{
		return scenario.actions[EActionTypes.Object1].actionGroup.objects;
	}

	/// <summary>
	/// Reads a terrain parameter at map point (x, y) straight from the scenario data, with no cell
	/// split.
	/// </summary>
	private static int Param(JScenario scenario, EParamTypes type, int x, int y)
	{
		return scenario.data.GetData(type, x, y);
	}

	// The sample copied as name into a new scenarios folder, which JConfig then names, with oldText
	// in its scenario.xml replaced by newText.
	private static void CopySample(string name, string oldText, string newText)
	{
		// The folder ends in a separator, which the folder + name concatenation relies on.
		string folder = TestScene.TempFolder();
		Directory.CreateDirectory(folder + name);
		foreach (string file in Directory.GetFiles(Path.Combine(TestScene.root, "scenarios", "Sample")))
			File.Copy(file, Path.Combine(folder, name, Path.GetFileName(file)));
		string xml = Path.Combine(folder, name, "scenario.xml");
		// A plain text replace: if oldText is absent, the copy stays the unchanged sample.
		File.WriteAllText(xml, File.ReadAllText(xml).Replace(oldText, newText));
		// From here on scenarios load from the temp folder, so a later load by name in the same
		// test reads the copy.
		JConfig.scenariosPath = folder;
	}

	/// <summary>
	/// The JGameControl loads on the next PlayerLoop.RunFrame and sets JGameControl.scenario. An
	/// empty path starts a new game and a folder with a savegame resumes it.
	/// </summary>
	private static JGameControl StartGame(string saveGamePath)
	{
		return TestScene.Add<JGameControl>(c =>
		{
			c.scenarioName = "Sample";
			c.saveGamePath = saveGamePath;
		});
	}

	[Fact]
	public void StartLoadsNewGameOrSavegame()
	{
		// Resets the scenario folder to the shipped one, since CopySample changes this static for
		// later loads.
		JConfig.scenariosPath = Path.Combine(TestScene.root, "scenarios") + Path.DirectorySeparatorChar;
		// Cleared so the asserts below see the scenario this start loaded, not one left from an
		// earlier test.
		JGameControl.scenario = null;
		StartGame(string.Empty);
		// The frame lets JGameControl do its load.
		PlayerLoop.RunFrame();
		JScenario scenario = JGameControl.scenario;
		Assert.Equal("Sample", scenario.name);
		Assert.True(scenario.IsGameMode);
		Assert.Same(scenario, scenario.progress.scenario);
		Assert.Equal(2010, scenario.progress.year);
		Assert.Equal(100000, scenario.progress.budget);

		string folder = TestScene.TempFolder();
		scenario.progress.year = 2013;
		scenario.progress.budget = 4321;
		scenario.data.SetData(EParamTypes.PH, 30, 100, 7);
		// Progress and terrain are saved separately into the same folder; the PH value set above
		// reaches the savegame only through data.Save.
		scenario.progress.Save(folder);
		scenario.data.Save(folder, false);

		// The savegame is named without the final separator.
		StartGame(folder.TrimEnd(Path.DirectorySeparatorChar));
		PlayerLoop.RunFrame();
		scenario = JGameControl.scenario;
		Assert.Equal(folder, scenario.saveGamePath);
		Assert.Same(scenario, scenario.progress.scenario);
		Assert.Equal(2013, scenario.progress.year);
		Assert.Equal(4321, scenario.progress.budget);
		Assert.Equal(7, Param(scenario, EParamTypes.PH, 30, 100));

		// A named folder without a savegame starts a new game.
		StartGame(TestScene.TempFolder());
		PlayerLoop.RunFrame();
		scenario = JGameControl.scenario;
		Assert.Null(scenario.saveGamePath);
		Assert.Equal(2010, scenario.progress.year);
		// The PH of 7 existed only in the savegame, so a fresh game has the sample's own value
		// there.
		Assert.NotEqual(7, Param(scenario, EParamTypes.PH, 30, 100));
	}

	[Fact]
	public void EndOfYear()
	{
		JScenario scenario = NewGame();
		JScenarioProgress progress = scenario.progress;
		JTerrainData data = scenario.data;
		// Three measures on separate squares plus a change to the first weir; their effects on
		// vegetation, maps and groundwater are checked after the year.
		Paint(progress, PLAGGEN, 20, 60);
		Paint(progress, KAPPEN, 110, 100);
		Paint(progress, MAAIEN, 50, 60);
		Weirs(scenario)[0].isChanged = true;
		// Read before the year so the weir's raise of 20 at (40, 43) can be checked.
		int waterHigh = Param(scenario, EParamTypes.GrondWaterHoog, 40, 43);
		JResearchPoint point = AddPoint(progress, 20, 60, EResearchTypes.VoedselGraad);
		// The expected message is built from the parameters before the year, one "name: value"
		// line each.
		string reading = "VoedselRijkdom: " + Param(scenario, EParamTypes.VoedselRijkdom, 20, 60) + "\nPH: " + Param(scenario, EParamTypes.PH, 20, 60) + "\n";
		// Survey marks in two cells. Cell (1, 1) at (32, 16) is map point (96, 80), whose nest
		// value 15 is checked below; the stored animal result there is 16, that value plus one.
		progress.GetInventarisationMap().GetCell(0, 0).Set(20, 20, 2);
		progress.GetInventarisationMap().GetCell(1, 1).Set(32, 16, 9);
		// Species 1 at (20, 20) starts at 1 and is expected at 2 after the year.
		Assert.Equal(1, data.GetSpecies(20, 20, 1));
		// A special value at (60, 100), beside the square (61, 100) whose Sloot parameter is
		// checked after the year.
		data.SetSpecial(60, 100, 3, 7);
		// Vegetation names of all 128 x 128 squares, compared one by one after the year.
		string[] before = Vegetation(scenario);

		TestScene.RunYear(scenario);

		// Measures 40 + 25 + 12, the weir 500, the research 80 and the surveys 2 + 3.
		Assert.Equal(100000 - 77 - 500 - 80 - 5, progress.budget);
		Assert.Equal("Heide", data.GetVegetation(20, 60).name);
		Assert.Equal("Grasland", data.GetVegetation(110, 100).name);
		Assert.Equal("Heide", data.GetVegetation(50, 60).name);
		// One-off measures leave the map, mowing stays for next year.
		Assert.Equal(0, Painted(progress, PLAGGEN, 20, 60));
		Assert.Equal(0, Painted(progress, KAPPEN, 110, 100));
		Assert.Equal(3, Painted(progress, MAAIEN, 50, 60));
		// Normal succession, only inside the reserve (x >= 8).
		string[] after = Vegetation(scenario);
		int changed = 0;
		for (int i = 0; i < after.Length; i++)
			if (before[i] != after[i])
			{
				// Index i is square (i % 128, i / 128), so this checks x >= 8 for every changed
				// square.
				Assert.True(i % 128 >= 8);
				changed++;
			}
		Assert.True(changed > 100);
		Assert.Equal(2, data.GetSpecies(20, 20, 1));
		// The placed weir is now enabled with its pending change cleared. laatsteStuw below is 0,
		// the index of that weir, just as placing weir 1 gives 1 in WeirIsPlacedAndRemoved.
		Assert.True(Weirs(scenario)[0].isEnabled);
		Assert.False(Weirs(scenario)[0].isChanged);
		Assert.Equal(waterHigh + 20, Param(scenario, EParamTypes.GrondWaterHoog, 40, 43));
		Assert.Equal(0.0, ((EcoNumberValue)scenario.context.Get("laatsteStuw")).v);
		Assert.Equal(15, data.GetAnimalSpecies(96, 80, 0));
		Assert.Equal(reading, point.measurements[0].msg);
		Assert.Equal(145, Param(scenario, EParamTypes.Sloot, 61, 100));

		// The surveys are stored, read before the year's growth and offset by one.
		Assert.False(progress.HasInventarisationMap());
		// One result map per survey kind, found by research type because their order is not fixed
		// by the asserts.
		JInventarisationResultMap[] results = progress.GetInventarisationResultMapArray();
		Assert.Equal(2, results.Length);
		JInventarisationResultMap plants = Array.Find(results, r => r.researchType == EResearchTypes.Inventarisatie2);
		JInventarisationResultMap animals = Array.Find(results, r => r.researchType == EResearchTypes.DierInventarisatie1);
		// Dated 2010, the year the survey was made, not the year that follows it.
		Assert.Equal(2010, plants.year);
		Assert.Equal(2, plants.GetCell(0, 0).Get(20, 20));
		Assert.Equal(16, animals.GetCell(1, 1).Get(32, 16));
	}

	[Fact]
	public void SecondStartIsRefused()
	{
		// Loaded without NewGame so the JDoSuccession component can be added and destroyed by
		// hand.
		JScenario scenario = TestScene.LoadSample(true);
		JDoSuccession succession = TestScene.Add<JDoSuccession>();
		// With the component gone, StartSuccession refuses and no year begins.
		UnityEngine.Object.DestroyImmediate(succession.gameObject);
		Assert.False(JDoSuccession.StartSuccession(scenario));
		Assert.False(JDoSuccession.IsDoingSuccession);

		TestScene.Add<JDoSuccession>();
		Paint(scenario.progress, PLAGGEN, 20, 60);
		// The year runs over frames; any start while IsDoingSuccession is true is refused.
		Assert.True(JDoSuccession.StartSuccession(scenario));
		Assert.True(JDoSuccession.IsDoingSuccession);
		Assert.False(JDoSuccession.StartSuccession(scenario));
		// Frames are pumped until the year ends; only then is the single sod cut of 40 charged.
		while (JDoSuccession.IsDoingSuccession)
			PlayerLoop.RunFrame();
		Assert.Equal(100000 - 40, scenario.progress.budget);
		// A further year still runs after the finished one.
		TestScene.RunYear(scenario);
	}

	[Fact]
	public void MeasuresApplyOncePerTileAndOnlyWhereValid()
	{
		JScenario scenario = NewGame();
		JScenarioProgress progress = scenario.progress;
		// Plaggen's group comes first; the mowing of the same tile waits.
		Paint(progress, PLAGGEN, 20, 60);
		Paint(progress, MAAIEN, 20, 60);
		// Grassland takes no felling, and x < 8 lies outside the reserve.
		Paint(progress, KAPPEN, 20, 70);
		Paint(progress, PLAGGEN, 4, 60);
		TestScene.RunYear(scenario);
		// Only 40 is charged. The map keeps the waiting mowing and the sod cut outside the
		// reserve, while the invalid felling is cleared.
		Assert.Equal(100000 - 40, progress.budget);
		Assert.Equal("Heide", scenario.data.GetVegetation(20, 60).name);
		Assert.Equal(3, Painted(progress, MAAIEN, 20, 60));
		Assert.Equal(0, Painted(progress, KAPPEN, 20, 70));
		Assert.Equal(1, Painted(progress, PLAGGEN, 4, 60));

		// Without measures allowed nothing is applied or charged.
		progress.allowMeasures = false;
		TestScene.RunYear(scenario);
		Assert.Equal(100000 - 40, progress.budget);
		// The mowing stays painted, waiting for a year that allows measures.
		Assert.Equal(3, Painted(progress, MAAIEN, 20, 60));
	}

	[Fact]
	public void WeirIsPlacedAndRemoved()
	{
		JScenario scenario = NewGame();
		// The second weir, placed while the first stays off.
		JScenario.ActionObject weir = Weirs(scenario)[1];
		// Groundwater at the weir and beside it, read before placing. The year adds 20 at (90, 43)
		// to both high and low, and 10 at (89, 45).
		int high = Param(scenario, EParamTypes.GrondWaterHoog, 90, 43);
		int low = Param(scenario, EParamTypes.GrondWaterLaag, 90, 43);
		int side = Param(scenario, EParamTypes.GrondWaterHoog, 89, 45);
		weir.isChanged = true;
		TestScene.RunYear(scenario);
		Assert.True(weir.isEnabled);
		Assert.False(Weirs(scenario)[0].isEnabled);
		// 100000 - 500 for placing the weir.
		Assert.Equal(99500, scenario.progress.budget);
		Assert.Equal(high + 20, Param(scenario, EParamTypes.GrondWaterHoog, 90, 43));
		Assert.Equal(low + 20, Param(scenario, EParamTypes.GrondWaterLaag, 90, 43));
		Assert.Equal(side + 10, Param(scenario, EParamTypes.GrondWaterHoog, 89, 45));
		// laatsteStuw holds 1, the index of the weir just placed.
		Assert.Equal(1.0, ((EcoNumberValue)scenario.context.Get("laatsteStuw")).v);

		// Removing costs nothing and takes the water back down.
		weir.isChanged = true;
		TestScene.RunYear(scenario);
		Assert.False(weir.isEnabled);
		Assert.False(weir.isChanged);
		Assert.Equal(99500, scenario.progress.budget);
		// Exactly the earlier values, so removing undoes the raise rather than lowering the water
		// further.
		Assert.Equal(high, Param(scenario, EParamTypes.GrondWaterHoog, 90, 43));
		Assert.Equal(low, Param(scenario, EParamTypes.GrondWaterLaag, 90, 43));
		Assert.Equal(side, Param(scenario, EParamTypes.GrondWaterHoog, 89, 45));
	}

	[Fact]
	public void NestReachStopsAtDistanceAndOpenWater()
	{
		JScenario scenario = NewGame();
		JTerrainData data = scenario.data;
		// A value at (20, 100) that is 0 after the year, so the year recomputes the nest map
		// instead of keeping old values.
		data.SetAnimalSpecies(20, 100, 0, 5);
		// Puts water above the ground at x = 100 for y from 60 to 100, a line of open water the
		// reach must not cross; (101, 80) stays 0.
		for (int y = 60; y <= 100; y++)
			data.SetWaterHeight(100, y, data.GetHeight(100, y) + 1f);
		TestScene.RunYear(scenario);
		// 2 females and 1 male reach 12 steps, the value dropping by 15/13 a step.
		Assert.Equal(15, data.GetAnimalSpecies(96, 80, 0));
		// Three steps from the nest at (96, 80): 15 - 3 × 15/13 ≈ 11.5, expected as 12.
		Assert.Equal(12, data.GetAnimalSpecies(99, 80, 0));
		// Twelve steps: 15 - 12 × 15/13 ≈ 1.15, expected as 2; the thirteenth step gives 0.
		Assert.Equal(2, data.GetAnimalSpecies(96, 92, 0));
		Assert.Equal(0, data.GetAnimalSpecies(96, 93, 0));
		Assert.Equal(0, data.GetAnimalSpecies(101, 80, 0));
		Assert.Equal(0, data.GetAnimalSpecies(20, 100, 0));
	}

	[Fact]
	public void SpeciesGrowUpToThreeAndSpawnNearby()
	{
		JScenario scenario = NewGame();
		JTerrainData data = scenario.data;
		// Clears species 1 everywhere so the three planted squares are its only sources.
		foreach (JCellData cell in data.cells)
			cell.ClearSpecies(1);
		// Wets the 7 x 7 block from (17, 17) to (23, 23) to 200, giving squares near (20, 20) with
		// GrondWaterHoog >= 128 for spawns.
		for (int i = 0; i < 49; i++)
			data.SetData(EParamTypes.GrondWaterHoog, 17 + i % 7, 17 + i / 7, 200);
		data.SetSpecies(20, 20, 1, 1);
		// (40, 30) starts at 3, the highest value, and must stay there.
		data.SetSpecies(40, 30, 1, 3);
		data.SetData(EParamTypes.GrondWaterHoog, 40, 30, 200);
		// Too dry for its rule.
		data.SetSpecies(30, 10, 1, 1);
		data.SetData(EParamTypes.GrondWaterHoog, 30, 10, 50);
		TestScene.RunYear(scenario);
		Assert.Equal(2, data.GetSpecies(20, 20, 1));
		Assert.Equal(3, data.GetSpecies(40, 30, 1));
		Assert.Equal(1, data.GetSpecies(30, 10, 1));
		int spawned = 0;
		for (int y = 0; y < 128; y++)
			for (int x = 0; x < 128; x++)
			{
				int v = data.GetSpecies(x, y, 1);
				// Skips empty squares and the three sources, so every other square with a value is
				// a new spawn.
				if (v == 0 || (x == 20 && y == 20) || (x == 40 && y == 30) || (x == 30 && y == 10))
					continue;
				// A spawn starts at 1, within three squares of a source on both axes, on ground
				// with GrondWaterHoog of at least 128.
				Assert.Equal(1, v);
				Assert.True(Near(x, y, 20, 20) || Near(x, y, 40, 30) || Near(x, y, 30, 10));
				Assert.True(data.GetData(EParamTypes.GrondWaterHoog, x, y) >= 128);
				spawned++;
			}
		Assert.True(spawned > 0);
	}

	/// <summary>
	/// A 7 x 7 square around (x0, y0): at most three squares off on each axis.
	/// </summary>
	private static bool Near(int x, int y, int x0, int y0)
	{
		return Math.Abs(x - x0) <= 3 && Math.Abs(y - y0) <= 3;
	}

	[Fact]
	public void YearWithoutProgressOrNormalSuccession()
	{
		// Editor mode: only the normal succession runs.
		JScenario scenario = TestScene.LoadSample(false);
		TestScene.Add<JDoSuccession>();
		int species = scenario.data.GetSpecies(20, 20, 1);
		string[] vegetation = Vegetation(scenario);
		TestScene.RunYear(scenario);
		// Vegetation changes, while species at (20, 20) stays as loaded and the nest map at (96,
		// 80) stays 0.
		Assert.NotEqual(vegetation, Vegetation(scenario));
		Assert.Equal(species, scenario.data.GetSpecies(20, 20, 1));
		Assert.Equal(0, scenario.data.GetAnimalSpecies(96, 80, 0));

		// A scenario with normalsuccession="false": species grow, vegetation stays.
		CopySample("Sample", "normalsuccession=\"true\"", "normalsuccession=\"false\"");
		// Loaded from the copy, given a fresh progress and made the current scenario before the
		// year runs.
		scenario = JScenario.Load("Sample", null, true, false);
		scenario.progress = new JScenarioProgress(scenario);
		JGameControl.scenario = scenario;
		vegetation = Vegetation(scenario);
		TestScene.RunYear(scenario);
		Assert.Equal(vegetation, Vegetation(scenario));
		Assert.Equal(2, scenario.data.GetSpecies(20, 20, 1));
	}

	private static string[] Vegetation(JScenario scenario)
	{
		// Row-major: index i is square (i % 128, i / 128) of the 128 x 128 map.
		string[] names = new string[128 * 128];
		for (int i = 0; i < names.Length; i++)
			names[i] = scenario.data.GetVegetation(i % 128, i / 128).name;
		return names;
	}

	[Fact]
	public void SaveAndLoadKeepTheGame()
	{
		JScenario scenario = TestScene.LoadSample(true);
		JScenarioProgress progress = scenario.progress;
		// Sets one of each kind of state the savegame must carry, from measures, research and
		// survey marks to nests, weirs, script globals, rules, terrain and player data, each
		// checked after Load.
		Paint(progress, PLAGGEN, 20, 60);
		Paint(progress, MAAIEN, 50, 60);
		Paint(progress, KAPPEN, 110, 100);
		JResearchPoint point = AddPoint(progress, 70, 70, EResearchTypes.VoedselGraad, EResearchTypes.BodemSamenstelling);
		point.measurements[0].msg = "VoedselRijkdom: 80\nPH: 90\n";
		progress.GetInventarisationMap().GetCell(1, 0).Set(3, 4, 9);
		JAnimalSpecies.Nest nest = new JAnimalSpecies.Nest();
		nest.position = new Coordinate(30, 100);
		nest.females = 1;
		nest.males = 2;
		// Keeps the sample's first nest and adds a second, so the load must keep both, in that
		// order.
		scenario.animalSpecies[0].nests = new JAnimalSpecies.Nest[] { scenario.animalSpecies[0].nests[0], nest };
		Weirs(scenario)[0].isEnabled = true;
		Weirs(scenario)[1].isChanged = true;
		// Runs the scenario's Object1Item script function with 1 and true; after loading,
		// laatsteStuw reads 1.
		scenario.context.functions["Object1Item"].Execute(scenario.context, new EcoValue[] { new EcoNumberValue(1), EcoBoolValue.Cast(true) });
		scenario.context.Set("klaar", true);
		scenario.oldContext.SetValue("LASTMEASURE", 0x23);
		scenario.gameRules[0].Disable();
		// Square (30, 100) gets the fourth vegetation of the first succession, which loads back as
		// Bos.
		scenario.data.SetVegetation(30, 100, scenario.successions[0].vegetation[3], 0);
		scenario.data.SetSpecies(30, 100, 0, 2);
		progress.budget = 777;
		progress.year = 2012;
		progress.playerFirstName = "Ans";
		progress.isMale = false;
		progress.allowResearch = false;
		// Costs computed before saving; the loaded game must give the same total.
		long costs = progress.CalculateYearlyCosts();
		string folder = TestScene.TempFolder();
		progress.Save(folder);
		scenario.data.Save(folder, false);

		// false loads the full game, not only the header as the preview does.
		JScenarioProgress loaded = JScenarioProgress.Load(folder, false);
		JScenario game = loaded.scenario;
		Assert.Equal(777, loaded.budget);
		Assert.Equal(2012, loaded.year);
		Assert.Equal("Ans", loaded.playerFirstName);
		Assert.False(loaded.isMale);
		Assert.False(loaded.allowResearch);
		// Left unchanged above, so it loads as true.
		Assert.True(loaded.allowMeasures);
		Assert.Same(loaded, game.progress);
		Assert.Equal(1, Painted(loaded, PLAGGEN, 20, 60));
		Assert.Equal(3, Painted(loaded, MAAIEN, 50, 60));
		Assert.Equal(1, Painted(loaded, KAPPEN, 110, 100));
		Assert.Equal(9, loaded.GetInventarisationMap().GetCell(1, 0).Get(3, 4));
		JResearchPoint[] points = loaded.GetResearchPointsArray();
		Assert.Single(points);
		Assert.Equal(70, points[0].y);
		Assert.Equal(EResearchTypes.BodemSamenstelling, points[0].measurements[1].researchType);
		Assert.Equal(point.measurements[0].msg, points[0].measurements[0].msg);
		// The second measurement had no message and loads as null.
		Assert.Null(points[0].measurements[1].msg);
		JAnimalSpecies.Nest[] nests = game.animalSpecies[0].nests;
		Assert.Equal(2, nests.Length);
		Assert.Equal(96, nests[0].position.x);
		Assert.True(nests[1].position.y == 100 && nests[1].males == 2);
		// Weir flags load independently: enabled without a pending change, and pending while still
		// disabled.
		Assert.True(Weirs(game)[0].isEnabled && !Weirs(game)[0].isChanged);
		Assert.True(Weirs(game)[1].isChanged && !Weirs(game)[1].isEnabled);
		Assert.Equal(1.0, ((EcoNumberValue)game.context.Get("laatsteStuw")).v);
		Assert.True(((EcoBoolValue)game.context.Get("klaar")).v);
		Assert.Equal(0x23, game.oldContext.GetValue("LASTMEASURE"));
		Assert.True(game.gameRules[0].disabled);
		Assert.Equal("Bos", game.data.GetVegetation(30, 100).name);
		Assert.Equal(2, game.data.GetSpecies(30, 100, 0));
		// An untouched square must match the scenario it was saved from.
		Assert.Equal(scenario.data.GetVegetation(20, 20).name, game.data.GetVegetation(20, 20).name);
		Assert.Equal(costs, loaded.CalculateYearlyCosts());
	}

	[Fact]
	public void LoadMissingPreviewAndSaveElsewhere()
	{
		JScenario scenario = TestScene.LoadSample(true);
		// A folder without a savegame loads as null.
		Assert.Null(JScenarioProgress.Load(TestScene.TempFolder(), false));
		Paint(scenario.progress, PLAGGEN, 20, 60);
		scenario.progress.year = 2011;
		scenario.data.SetVegetation(30, 100, scenario.successions[0].vegetation[3], 0);
		string first = TestScene.TempFolder();
		scenario.progress.Save(first);
		scenario.data.Save(first, false);

		// A preview reads the header only.
		JScenarioProgress preview = JScenarioProgress.Load(first, true);
		Assert.Equal(2011, preview.year);
		Assert.Equal("Sample", preview.scenarioName);
		Assert.Null(preview.scenario.data);
		// Even the painted sod-cut group is absent from a preview.
		Assert.False(preview.HasMeasureMap(EActionGroups.Groep_GrondBewerken));

		// Saved elsewhere, the cells kept in the first save go along.
		JScenarioProgress loaded = JScenarioProgress.Load(first, false);
		string second = TestScene.TempFolder();
		loaded.Save(second);
		loaded.scenario.data.Save(second, false);
		// Deleting the first save shows that the second holds everything on its own.
		Directory.Delete(first, true);
		JScenarioProgress again = JScenarioProgress.Load(second, false);
		Assert.Equal("Bos", again.scenario.data.GetVegetation(30, 100).name);
		Assert.Equal(1, Painted(again, PLAGGEN, 20, 60));

		// A new game saved, played on and saved elsewhere loads from there as it was, also the cells
		// that the year left alone.
		scenario = NewGame();
		// Succession flags are cleared on every cell before the edit at (20, 20) and the first
		// save.
		foreach (JCellData cell in scenario.data.cells)
			cell.ClearNeedCalculateSuccession();
		scenario.data.SetVegetation(20, 20, scenario.successions[0].vegetation[3], 0);
		first = TestScene.TempFolder();
		scenario.progress.Save(first);
		scenario.data.Save(first, false);
		TestScene.RunYear(scenario);
		second = TestScene.TempFolder();
		scenario.progress.Save(second);
		scenario.data.Save(second, false);
		Directory.Delete(first, true);
		Assert.Equal(Vegetation(scenario), Vegetation(JScenarioProgress.Load(second, false).scenario));
	}

	[Fact]
	public void YearlyCosts()
	{
		JScenario scenario = NewGame();
		JScenarioProgress progress = scenario.progress;
		// Three mowed squares at 12 each and two sod cuts at 40 each.
		for (int x = 50; x < 53; x++)
			Paint(progress, MAAIEN, x, 60);
		Paint(progress, PLAGGEN, 20, 60);
		Paint(progress, PLAGGEN, 21, 60);
		// The point adds 80 + 100 to the costs asserted below; its third measurement already
		// carries a message.
		JResearchPoint point = AddPoint(progress, 70, 70, EResearchTypes.VoedselGraad, EResearchTypes.BodemSamenstelling, EResearchTypes.WaterHuishouding, EResearchTypes.PeilbuisExtra1);
		point.measurements[2].msg = "al gemeten";
		// The first weir is to be placed, the second to be removed.
		Weirs(scenario)[0].isChanged = true;
		Weirs(scenario)[1].isEnabled = true;
		Weirs(scenario)[1].isChanged = true;
		JInventarisationMap survey = progress.GetInventarisationMap();
		// Five squares marked 1 and two marked 9, charged 2 and 3 each in the total below.
		for (int x = 0; x < 5; x++)
			survey.GetCell(0, 1).Set(x + 20, 10, 1);
		survey.GetCell(1, 1).Set(1, 1, 9);
		survey.GetCell(1, 1).Set(2, 1, 9);
		// Asks for the path group's map without painting on it; the total has no share for it.
		progress.GetMeasureMap(EActionGroups.Groep_Paden);

		long costs = progress.CalculateYearlyCosts();
		// 36 + 80 + 180 + 500 + 10 + 6 = 812; removing the second weir adds nothing.
		Assert.Equal(3 * 12 + 2 * 40 + 80 + 100 + 500 + 5 * 2 + 2 * 3, costs);
		// The year charges what was shown.
		TestScene.RunYear(scenario);
		Assert.Equal(100000 - costs, progress.budget);
		// Mowing stays a yearly cost; a measure the scenario has no price for adds nothing.
		Assert.Equal(3 * 12, progress.CalculateYearlyCosts());
		Paint(progress, EActionTypes.Bemesten, 30, 60);
		Assert.Equal(3 * 12, progress.CalculateYearlyCosts());
	}

	[Fact]
	public void EncyclopediaEntriesViewed()
	{
		JScenario scenario = TestScene.LoadSample(true);
		JScenarioProgress progress = scenario.progress;
		// Entries match regardless of case: HEIDE adds nothing beside Heide, so two entries count.
		Assert.False(progress.IsEncyclopediaEntryViewed("Heide"));
		progress.MarkEncyclopediaEntryViewed("Heide");
		progress.MarkEncyclopediaEntryViewed("HEIDE");
		progress.MarkEncyclopediaEntryViewed("Struikheide");
		Assert.Equal(2, progress.CountEncyclopediaViewer());
		Assert.True(progress.IsEncyclopediaEntryViewed("hEIde"));

		string folder = TestScene.TempFolder();
		progress.Save(folder);
		scenario.data.Save(folder, false);
		JScenarioProgress loaded = JScenarioProgress.Load(folder, false);
		// The viewed set survives save and load and still matches regardless of case.
		Assert.Equal(2, loaded.CountEncyclopediaViewer());
		Assert.True(loaded.IsEncyclopediaEntryViewed("STRUIKHEIDE"));
		loaded.MarkEncyclopediaEntryViewed("heide");
		Assert.Equal(2, loaded.CountEncyclopediaViewer());
	}

	/// <summary>
	/// Reads a script global as a number; the cast fails if the global holds another kind of value.
	/// </summary>
	private static double Global(JScenario scenario, string name)
	{
		return ((EcoNumberValue)scenario.context.Get(name)).v;
	}

	// Each rule counts its runs; one disables itself, one fails while running.
	[Fact]
	public void GameRulesRunAtTheirEvents()
	{
		// Appends nine rules before </scenario>. Twee's mask 20 combines 16 and 4, so it counts
		// once at load and again in the year. volgorde ends as 12 because Voor (mask 8) appends 1
		// before Na (mask 16) appends 2, though Na is listed first.
		CopySample("Regels", "</scenario>",
			"<gamerule name=\"Onderzoek\" mask=\"1\" script=\"onderzoek = onderzoek + 1;\"/>\n" +
			"<gamerule name=\"Maatregel\" mask=\"2\" script=\"maatregel = maatregel + 1;\"/>\n" +
			"<gamerule name=\"Laden\" mask=\"4\" script=\"laden = laden + 1;\"/>\n" +
			"<gamerule name=\"Fout\" mask=\"8\" script=\"fout = onbekend;\"/>\n" +
			"<gamerule name=\"Na\" mask=\"16\" script=\"na = na + 1;\nvolgorde = volgorde * 10 + 2;\"/>\n" +
			"<gamerule name=\"Voor\" mask=\"8\" script=\"voor = voor + 1;\nvolgorde = volgorde * 10 + 1;\"/>\n" +
			"<gamerule name=\"Encyclopedie\" mask=\"32\" script=\"encyclopedie = encyclopedie + 1;\"/>\n" +
			"<gamerule name=\"Twee\" mask=\"20\" script=\"twee = twee + 1;\"/>\n" +
			"<gamerule name=\"Eenmalig\" mask=\"16\" script=\"eenmalig = eenmalig + 1;\n_disablerule = true;\"/>\n" +
			"</scenario>");
		// The counters start at 0 in a savegame, which the game then starts from.
		JScenario scenario = JScenario.Load("Regels", null, true, false);
		scenario.progress = new JScenarioProgress(scenario);
		// The counters are set in the context before saving, so the savegame carries them at 0.
		new EcoScript().ParseBlock(scenario.context, "onderzoek = 0; maatregel = 0; laden = 0; na = 0; voor = 0; volgorde = 0; encyclopedie = 0; twee = 0; eenmalig = 0;").Execute(scenario.context);
		string save = TestScene.TempFolder();
		scenario.progress.Save(save);
		scenario.data.Save(save, false);
		TestScene.Add<JDoSuccession>();
		// Loading the savegame runs the mask-4 rules: laden and twee read 1 right after the first
		// frame.
		StartGame(save);
		PlayerLoop.RunFrame();
		scenario = JGameControl.scenario;
		Assert.Equal(new double[] { 0, 0, 1, 0, 0, 1 }, new double[] { Global(scenario, "onderzoek"), Global(scenario, "maatregel"), Global(scenario, "laden"), Global(scenario, "voor"), Global(scenario, "na"), Global(scenario, "twee") });

		// Console.Error is captured so the failing rule's message can be checked, and the finally
		// block restores it even if the year throws.
		TextWriter console = Console.Error;
		StringWriter errors = new StringWriter();
		Console.SetError(errors);
		try
		{
			TestScene.RunYear(scenario);
		}
		finally
		{
			Console.SetError(console);
		}
		// The failing rule only reports; the other rules still run, as the counters below show.
		Assert.Contains("Fout: Script fout: line 1: unknown name 'onbekend'", errors.ToString());
		// eenmalig ran once and then disabled itself through _disablerule.
		Assert.Equal(new double[] { 1, 1, 1, 1, 1, 2, 12, 1 }, new double[] { Global(scenario, "onderzoek"), Global(scenario, "maatregel"), Global(scenario, "laden"), Global(scenario, "voor"), Global(scenario, "na"), Global(scenario, "twee"), Global(scenario, "volgorde"), Global(scenario, "eenmalig") });
		// Index 9 is the last added rule, Eenmalig, after the sample's own rule at index 0.
		Assert.True(scenario.gameRules[9].disabled);

		scenario.progress.MarkEncyclopediaEntryViewed("Heide");
		// Marking the same entry again in other case causes no second mask-32 run.
		scenario.progress.MarkEncyclopediaEntryViewed("heide");
		Assert.Equal(1, Global(scenario, "encyclopedie"));

		// The disabled rule stays off after save and load.
		save = TestScene.TempFolder();
		scenario.progress.Save(save);
		scenario.data.Save(save, false);
		scenario = JScenarioProgress.Load(save, false).scenario;
		TestScene.RunYear(scenario);
		// na rises to 2 in the next year while eenmalig stays 1, its disabled flag kept by the
		// savegame.
		Assert.Equal(2, Global(scenario, "na"));
		Assert.Equal(1, Global(scenario, "eenmalig"));
	}
}
