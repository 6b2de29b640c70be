using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Plays the engine's part for the game's scripts: builds the scene they expect, loads a scenario
/// (or goes on from a savegame), ends years as the end-of-year button does and saves the game.
/// usage: dotnet run --project example -- &lt;scenario&gt; [years] [save folder]
/// </summary>
public static class Program
{
	public static int Main(string[] args)
	{
		if (args.Length < 1)
		{
			Console.Error.WriteLine("usage: dotnet run --project example -- <scenario> [years] [save folder]");
			return 1;
		}
		int years = args.Length > 1 ? int.Parse(args[1]) : 0;
		string saveFolder = null;
		if (args.Length > 2)
		{
			saveFolder = args[2];
			if (!saveFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
				saveFolder += Path.DirectorySeparatorChar;
		}

		// A save folder that holds a savegame is continued; otherwise a new game starts.
		string saveGamePath = saveFolder != null && File.Exists(saveFolder + "savegame.xml") ? saveFolder : string.Empty;
		BuildScene(args[0], saveGamePath);

		for (int i = 0; i < 10 && JGameControl.scenario == null; i++)
			PlayerLoop.RunFrame();
		JScenario scenario = JGameControl.scenario;
		if (scenario == null)
		{
			Console.Error.WriteLine("The game did not load.");
			return 1;
		}
		JScenarioProgress progress = scenario.progress;
		Console.WriteLine("Scenario " + scenario.name + ": terrain " + scenario.data.width + "x" + scenario.data.height + ", year " + progress.year + ", budget " + progress.budget);

		// The end-of-year button: the costs the player is shown, then the succession, then the next
		// year.
		for (int i = 0; i < years; i++)
		{
			long costs = progress.CalculateYearlyCosts();
			if (!JDoSuccession.StartSuccession(scenario))
			{
				Console.Error.WriteLine("The succession did not start.");
				return 1;
			}
			while (JDoSuccession.IsDoingSuccession)
				PlayerLoop.RunFrame();
			progress.year++;
			Console.WriteLine("Year " + progress.year + ": budget " + progress.budget + ", yearly costs " + costs);
		}

		if (saveFolder != null)
		{
			progress.Save(saveFolder);
			// Only the cells that changed are written; the others stay in the scenario's folder.
			scenario.data.Save(saveFolder, false);
			Console.WriteLine("Saved to " + saveFolder);
		}
		return 0;
	}

	/// <summary>
	/// The scene: each GameObject is built inactive, gets its components and inspector fields, and
	/// is then activated, so that Awake sees the filled fields. Prefabs stay active, as the stand-in
	/// wants. Art is a blank placeholder named for what it stands for.
	/// </summary>
	private static void BuildScene(string scenarioName, string saveGamePath)
	{
		GameObject camera = Inactive("Main Camera");
		camera.tag = "MainCamera";
		camera.transform.position = new Vector3(1280f, 1500f, 1280f);
		camera.AddComponent<Camera>();
		camera.AddComponent<JCamera>();

		GameObject elementsGO = Inactive("Elements");
		JElements elements = elementsGO.AddComponent<JElements>();
		// One per animal type, without UNDEFINED, each with the JAnimal that a shown cell fills in.
		elements.animalPrefabs = new GameObject[Enum.GetValues(typeof(EAnimalTypes)).Length - 1];
		for (int i = 0; i < elements.animalPrefabs.Length; i++)
		{
			elements.animalPrefabs[i] = new GameObject(((EAnimalTypes)i).ToString());
			elements.animalPrefabs[i].AddComponent<JAnimal>();
		}
		GameObject building = Inactive("Huis");
		building.AddComponent<MeshFilter>().sharedMesh = new Mesh();
		building.AddComponent<MeshRenderer>().sharedMaterial = Placeholder("Huis");
		building.SetActive(true);
		elements.buildingPrefabs = new GameObject[] { building };
		elements.treePrototypes = new GameObject[] { new GameObject("Boom") };
		// Two or more instances of an object are merged through its mesh and material.
		GameObject thing = new GameObject("Object");
		thing.AddComponent<MeshFilter>().sharedMesh = new Mesh();
		thing.AddComponent<MeshRenderer>().sharedMaterial = Placeholder("Object");
		elements.objectPrefabs = new GameObject[] { thing };
		DetailPrototype detail = new DetailPrototype();
		detail.prototype = new GameObject("Gras");
		elements.detailPrototypes = new DetailPrototype[] { detail };
		JXTEExtraTileLayerPrototype layer = new JXTEExtraTileLayerPrototype();
		layer.material = Placeholder("Laag");
		elements.layerPrototypes = new JXTEExtraTileLayerPrototype[] { layer };

		GameObject successionGO = Inactive("Succession");
		successionGO.AddComponent<JDoSuccession>();

		GameObject tag = Inactive("ResearchTag");
		tag.AddComponent<BoxCollider>();
		tag.AddComponent<JDisplayTag>();
		tag.SetActive(true);
		GameObject researchGO = Inactive("ResearchPoints");
		researchGO.AddComponent<JResearchPointsMgr>().tagPrefab = tag;

		GameObject winGO = Inactive("WinMgr");
		GUISkin skin = new GUISkin();
		skin.name = "Skin";
		winGO.AddComponent<JWinMgr>().skin = skin;

		GameObject area = Inactive("DisplayArea");
		area.AddComponent<MeshFilter>();
		area.AddComponent<MeshRenderer>();
		area.AddComponent<JDisplayArea>();
		area.SetActive(true);
		GameObject areasGO = Inactive("DisplayAreas");
		// Areas and the brush are built in tiles.
		areasGO.transform.localScale = new Vector3(JTerrainData.HORIZONTAL_SCALE, 1f, JTerrainData.HORIZONTAL_SCALE);
		JDisplayAreas areas = areasGO.AddComponent<JDisplayAreas>();
		areas.displayAreaPrefab = area;
		areas.baseMaterial = Placeholder("Gebied");

		GameObject renderTagGO = Inactive("RenderTag");
		JRenderTag renderTag = renderTagGO.AddComponent<JRenderTag>();
		GameObject tagCamera = new GameObject("TagCamera");
		tagCamera.transform.parent = renderTagGO.transform;
		renderTag.renderCamera = tagCamera.AddComponent<Camera>();
		renderTag.backgroundColour = Placeholder("TagAchtergrond");
		Font font = new Font();
		font.name = "TagLetter";
		font.material = Placeholder("TagLetter");
		renderTag.title = MakeText(renderTagGO, "TagTitel", font);
		renderTag.content = MakeText(renderTagGO, "TagInhoud", font);

		GameObject editorGO = Inactive("Editor");
		JEditor editor = editorGO.AddComponent<JEditor>();
		GameObject editArea = Inactive("EditArea");
		editArea.AddComponent<MeshFilter>();
		editArea.AddComponent<MeshRenderer>();
		editArea.AddComponent<JEditArea>();
		editArea.SetActive(true);
		GameObject editAreasGO = Inactive("EditAreas");
		editAreasGO.transform.localScale = new Vector3(JTerrainData.HORIZONTAL_SCALE, 1f, JTerrainData.HORIZONTAL_SCALE);
		editAreasGO.AddComponent<MeshFilter>();
		editAreasGO.AddComponent<MeshRenderer>();
		JEditAreas editAreas = editAreasGO.AddComponent<JEditAreas>();
		editAreas.areaPrefab = editArea;
		editAreas.editor = editor;

		GameObject terrainGO = Inactive("Terrain");
		terrainGO.layer = 8;
		terrainGO.AddComponent<Terrain>();
		terrainGO.AddComponent<TerrainCollider>();
		terrainGO.AddComponent<JRenderTerrain>();

		GameObject controlGO = Inactive("GameControl");
		JGameControl control = controlGO.AddComponent<JGameControl>();
		control.scenarioName = scenarioName;
		control.saveGamePath = saveGamePath;

		foreach (GameObject go in new GameObject[] { camera, elementsGO, successionGO, researchGO, winGO, areasGO, renderTagGO, editorGO, editAreasGO, terrainGO, controlGO })
			go.SetActive(true);
	}

	private static GameObject Inactive(string name)
	{
		GameObject go = new GameObject(name);
		go.SetActive(false);
		return go;
	}

	private static Material Placeholder(string name)
	{
		Material material = new Material();
		material.name = name;
		return material;
	}

	private static TextMesh MakeText(GameObject parent, string name, Font font)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		TextMesh text = go.AddComponent<TextMesh>();
		text.font = font;
		return text;
	}
}
