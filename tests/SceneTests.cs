/*
 * Runs the scene components one frame at a time through PlayerLoop.RunFrame against the sample
 * scenario from TestScene, checking display areas, the editing brush, the window manager, research
 * tags, tag rendering, terrain display and ditch heights. New and Add record every GameObject they
 * make in created, and Dispose destroys them all. xUnit builds a fresh instance for each test and
 * calls Dispose afterwards, which also resets the Alt key and JConfig.editHouses, the static state
 * some tests change. Helpers such as BrushScene, CellScene and Show build the shared scenes, and
 * private fields are read by reflection. A tile's centre lies at tile * 20 + 10 world units, and a
 * cell spans 64 tiles.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using UnityEngine;
using Xunit;

// Scene parts driven through the player loop as example/Program.cs drives them.
public class SceneTests : IDisposable
{
	/// <summary>
	/// Every GameObject a test makes, whether through New, Add or ShownTerrain. Dispose destroys
	/// each one, so no object leaks into the next test.
	/// </summary>
	private readonly List<GameObject> created = new List<GameObject>();

	/// <summary>
	/// Runs after each test. Input and JConfig are static, so a key left held or edit mode left on
	/// would otherwise carry over into later tests.
	/// </summary>
	public void Dispose()
	{
		foreach (GameObject go in created)
			UnityEngine.Object.DestroyImmediate(go);
		Input.SetKey(KeyCode.LeftAlt, false);
		JConfig.editHouses = false;
	}

	/// <summary>
	/// Makes a plain GameObject and registers it for destruction, for prefabs and helper objects
	/// built by hand.
	/// </summary>
	private GameObject New(string name)
	{
		GameObject go = new GameObject(name);
		created.Add(go);
		return go;
	}

	/// <summary>
	/// Lets TestScene create the component and run init on it, then records the component's
	/// GameObject so Dispose removes it.
	/// </summary>
	private T Add<T>(Action<T> init = null) where T : Component
	{
		T component = TestScene.Add<T>(init);
		created.Add(component.gameObject);
		return component;
	}

	/// <summary>
	/// Lists the direct children only, in sibling order; grandchildren are not included.
	/// </summary>
	private static Transform[] Children(Transform t)
	{
		return t.Cast<Transform>().ToArray();
	}

	[Fact]
	public void DisplayAreasShowNonEmptyCellsUntilCleanup()
	{
		// The loaded sample gives cell (1, 0) a measure map for the mowing group. Only that cell
		// gets a value below.
		JScenario scenario = TestScene.LoadSample(true);
		GameObject prefab = New("DisplayArea");
		prefab.AddComponent<MeshFilter>();
		prefab.AddComponent<MeshRenderer>();
		prefab.AddComponent<JDisplayArea>();
		Material baseMaterial = new Material();
		JDisplayAreas areas = Add<JDisplayAreas>(a => { a.displayAreaPrefab = prefab; a.baseMaterial = baseMaterial; });
		JMeasureMap map = scenario.progress.GetMeasureMap(EActionGroups.Groep_Maaien);
		// Tile (5, 6) of cell (1, 0) gets value 3, so exactly one quad is expected.
		map.GetCell(1, 0).Set(5, 6, 3);
		Texture2D tex = new Texture2D(8, 8, TextureFormat.RGB24, false);

		JDisplayAreas.SetupDisplayAreas(tex, map);
		PlayerLoop.RunFrame();

		// Only cell (1, 0) holds a value: one quad on the terrain's corner heights.
		GameObject area = Assert.Single(Children(areas.transform)).gameObject;
		// The area sits at the cell's origin in tile units: cell x 1 * 64 tiles = 64.
		Assert.Equal(new Vector3(64f, 0f, 0f), area.transform.localPosition);
		Mesh mesh = area.GetComponent<MeshFilter>().sharedMesh;
		Assert.Equal(4, mesh.vertexCount);
		JCellData cell = scenario.data.GetCell(1, 0);
		// Vertex 3 is the far corner of tile (5, 6), namely (6, 7), raised to the terrain's corner
		// height there.
		Assert.Equal(new Vector3(6f, cell.GetCornerHeight(6, 7), 7f), mesh.vertices[3]);
		// Value 3 is column 2, row 9 of the atlas.
		Assert.Equal(0.2f, mesh.uv[0].x, 4);
		Assert.Equal(0.9f, mesh.uv[0].y, 4);
		// Each area gets its own material carrying tex, while baseMaterial keeps no texture.
		// Unity's overloaded == also reports the removed JDisplayArea component as null.
		Assert.Same(tex, area.GetComponent<MeshRenderer>().sharedMaterial.mainTexture);
		Assert.Null(baseMaterial.mainTexture);
		Assert.True(area.GetComponent<JDisplayArea>() == null);

		// Cleanup removes the children and destroys their meshes, which the == null check on the
		// mesh confirms, and it switches the areas object off.
		JDisplayAreas.Cleanup();
		PlayerLoop.RunFrame();
		Assert.Empty(Children(areas.transform));
		Assert.True(mesh == null);
		Assert.False(areas.gameObject.activeSelf);
	}

	// A main camera looking straight down.
	private Camera MainCamera()
	{
		GameObject cameraGO = New("Main Camera");
		cameraGO.tag = "MainCamera";
		cameraGO.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
		cameraGO.AddComponent<JCamera>();
		return cameraGO.AddComponent<Camera>();
	}

	// The scene's terrain on layer 8, shown by JRenderTerrain.
	private JRenderTerrain ShownTerrain(int blockSize)
	{
		// The layer and the Terrain and TerrainCollider components are set inside init, before
		// TestScene's Add returns the component.
		JRenderTerrain terrain = Add<JRenderTerrain>(r =>
		{
			r.gameObject.layer = 8;
			r.gameObject.AddComponent<Terrain>();
			r.gameObject.AddComponent<TerrainCollider>();
			r.blockSize = blockSize;
		});
		// The parent of the shown objects is registered as well, so Dispose destroys it along with
		// the terrain.
		created.Add(Objects(terrain));
		return terrain;
	}

	// The parent of the shown objects, buildings, animals and water.
	private static GameObject Objects(JRenderTerrain terrain)
	{
		// Reads JRenderTerrain's private instance field objects by reflection, so the tests can
		// inspect what the terrain displays.
		return (GameObject)typeof(JRenderTerrain).GetField("objects", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(terrain);
	}

	// The brush (hidden by its Start), a main camera looking down, the mouse mid-screen, the terrain.
	private JEditAreas BrushScene(out Camera camera)
	{
		// Loads the sample with false, unlike the true that the display tests pass.
		TestScene.LoadSample(false);
		Add<JElements>();
		camera = MainCamera();
		ShownTerrain(4);
		// With the mouse at mid-screen and the camera looking straight down, the brush targets the
		// tile right under the camera.
		Input.mousePosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);

		GameObject editArea = New("EditArea");
		editArea.AddComponent<MeshFilter>();
		editArea.AddComponent<MeshRenderer>();
		editArea.AddComponent<JEditArea>();
		JEditor editor = Add<JEditor>();
		JEditAreas brush = Add<JEditAreas>(a =>
		{
			a.gameObject.AddComponent<MeshFilter>();
			a.gameObject.AddComponent<MeshRenderer>();
			a.areaPrefab = editArea;
			a.editor = editor;
		});
		// Start hides the brush until a tool enables it.
		PlayerLoop.RunFrame();
		Assert.False(brush.gameObject.activeSelf);
		return brush;
	}

	/// <summary>
	/// Puts the camera above the centre of tile (tx, ty). For example, tile (64, 30) gives (1290,
	/// 500, 610). The default height of 500 counts as near view, while
	/// BrushIgnoresClicksItShouldNotTake uses 1500 for far view.
	/// </summary>
	private static void MoveOver(Camera camera, int tx, int ty, float height = 500f)
	{
		camera.transform.position = new Vector3(tx * 20f + 10f, height, ty * 20f + 10f);
	}

	/// <summary>
	/// Holds Shift only for the single frame the press is processed, and that frame is what makes
	/// the brush paint or erase. The mouse button is not released here.
	/// </summary>
	private static void Click(bool shift = false)
	{
		Input.SetKey(KeyCode.LeftShift, shift);
		Input.SetMouseButtonDown(0, true);
		PlayerLoop.RunFrame();
		Input.SetKey(KeyCode.LeftShift, false);
	}

	/// <summary>
	/// Gathers the brush's points as (x, y) to strength. Dictionary.Add throws on a repeated key,
	/// so a point reported twice also fails the test.
	/// </summary>
	private static Dictionary<(int, int), int> Points(JEditAreas brush)
	{
		Dictionary<(int, int), int> points = new Dictionary<(int, int), int>();
		brush.ProcessPoints((x, y, s) => points.Add((x, y), s));
		return points;
	}

	[Fact]
	public void BrushPaintsAndErasesWhereTheTerrainIsClicked()
	{
		Camera camera;
		JEditAreas brush = BrushScene(out camera);
		MoveOver(camera, 64, 30);
		// Radius 1, strength 0.6, no smoothing: each point of the plus shape gets 0.6 * 100 = 60.
		brush.EnableSelecting(1, 0.6f, false);
		Click();

		// A radius 1 brush at (64, 30) spans the sections of cells (0, 0) and (1, 0).
		Dictionary<(int, int), int> points = Points(brush);
		Assert.Equal(new[] { (63, 30), (64, 29), (64, 30), (64, 31), (65, 30) }, points.Keys.OrderBy(p => p).ToArray());
		Assert.All(points.Values, v => Assert.Equal(60, v));
		// The preview uses 4 vertices per point: 5 points * 4 = 20.
		Assert.Equal(20, brush.GetComponent<MeshFilter>().sharedMesh.vertexCount);
		brush.Redraw();
		// After Redraw, section areas[0, 1] holds the 4 points with x of at least 64, which is
		// cell (1, 0): 4 * 4 = 16 vertices.
		Assert.Equal(16, brush.areas[0, 1].GetComponent<MeshFilter>().sharedMesh.vertexCount);

		// Shift-click erases the brush strength.
		brush.EnableSelecting(0, 0.25f, false);
		Click(true);
		// Relative erasing subtracts the strength: 60 - 25 = 35 at the centre.
		Assert.Equal(35, Points(brush)[(64, 30)]);
	}

	[Fact]
	public void BrushStrengthRules()
	{
		Camera camera;
		JEditAreas brush = BrushScene(out camera);
		MoveOver(camera, 30, 30);

		// Smooth painting rounds the falloff down to tenths: 100 in the middle, 70 and 50 further out.
		brush.EnableSelecting(2, 1f, true);
		Click();
		Dictionary<(int, int), int> points = Points(brush);
		Assert.Equal(9, points.Count);
		Assert.Equal(100, points[(30, 30)]);
		Assert.Equal(70, points[(31, 30)]);
		Assert.Equal(50, points[(31, 31)]);
		// (30, 28) is 2 tiles away, which falls outside the smooth radius 2 brush's 3 by 3 result.
		Assert.False(points.ContainsKey((30, 28)));

		// Relative painting adds up to at most 100; absolute painting sets the strength.
		brush.EnableSelecting(2, 0.4f, false);
		Click();
		points = Points(brush);
		// Adding 0.4: 70 + 40 = 110 is capped at 100, 50 + 40 = 90, and a point left out before
		// starts at 40.
		Assert.Equal(100, points[(31, 30)]);
		Assert.Equal(90, points[(31, 31)]);
		Assert.Equal(40, points[(30, 28)]);
		// The extra true arguments select absolute mode, so radius 0 sets the centre to exactly 30
		// instead of adding to it.
		brush.EnableSelecting(0, 0.3f, false, false, true);
		Click();
		Assert.Equal(30, Points(brush)[(30, 30)]);

		// An absolute erase clears whatever its strength.
		brush.EnableSelecting(1, 0.1f, false, false, true);
		Click(true);
		points = Points(brush);
		Assert.Equal(8, points.Count);
		Assert.False(points.ContainsKey((30, 30)));

		// Erasing the last points of a section forgets it.
		brush.EnableSelecting(2, 1f, false);
		// A radius 2 full-strength erase clears the remaining 8 points. The section is released at
		// once, and its child object is gone after the next frame.
		Click(true);
		Assert.Empty(Points(brush));
		Assert.Null(brush.areas[0, 0]);
		PlayerLoop.RunFrame();
		Assert.Empty(Children(brush.transform));
	}

	[Fact]
	public void BrushIgnoresClicksItShouldNotTake()
	{
		Camera camera;
		JEditAreas brush = BrushScene(out camera);
		Add<JWinMgr>();

		// With needSuccession only tiles that take part in the succession are painted; x < 8 lies
		// outside the reserve.
		MoveOver(camera, 7, 30);
		// The fourth argument limits the brush to tiles that take part in the succession. Of the
		// plus shape around (7, 30), only (8, 30) qualifies.
		brush.EnableSelecting(1, 1f, false, true, false);
		Click();
		Assert.Equal(new[] { (8, 30) }, Points(brush).Keys.ToArray());
		Mesh preview = brush.GetComponent<MeshFilter>().sharedMesh;
		Assert.Equal(4, preview.vertexCount);
		// Clears the limit again so the later clicks paint whole shapes.
		brush.limitToNeedSuccession = false;

		// In far view the brush does nothing.
		MoveOver(camera, 30, 30, 1500f);
		Click();
		// At height 1500 the click changes nothing, so the preview keeps the 4 vertices from the
		// last click.
		Assert.Equal(4, preview.vertexCount);

		// Over a window or with Alt held: no paint; with Alt no preview either.
		MoveOver(camera, 30, 30);
		// A plain frame back in near view rebuilds the preview for the full 5-point shape: 20
		// vertices.
		PlayerLoop.RunFrame();
		Assert.Equal(20, preview.vertexCount);
		Vector3 mouse = Input.mousePosition;
		// JWinMgr rects use GUI coordinates with y counted from the top, so the mouse's bottom-up
		// y is flipped to centre a 20 by 20 rect on the cursor.
		JWinMgr.AddRect(new Rect(mouse.x - 10f, Screen.height - mouse.y - 10f, 20f, 20f));
		Click();
		// Releasing the button and running two frames lets the window manager let go of the press
		// that started over the rect before the Alt case.
		Input.SetMouseButtonUp(0, true);
		PlayerLoop.RunFrame();
		PlayerLoop.RunFrame();
		Assert.Equal(20, preview.vertexCount);
		Input.SetKey(KeyCode.LeftAlt, true);
		Click();
		Input.SetKey(KeyCode.LeftAlt, false);
		// With Alt held the preview is emptied and nothing is painted, so the single point from
		// (8, 30) remains.
		Assert.Equal(0, preview.vertexCount);
		Assert.Single(Points(brush));
		Click();
		// The same click without Alt paints the 5-point shape at (30, 30) beside the earlier
		// point: 1 + 5 = 6.
		Assert.Equal(6, Points(brush).Count);
	}

	[Fact]
	public void WindowManagerKeepsPressesThatStartInAWindow()
	{
		JWinMgr mgr = Add<JWinMgr>();
		Rect rect = new Rect(100f, 100f, 200f, 100f);
		int drawn = -1;
		// Window returns the rect it was given and calls the draw callback with the window id, and
		// drawn records that id.
		Assert.Equal(rect, JWinMgr.Window(7, rect, id => drawn = id, "Venster", null));
		Assert.Equal(7, drawn);
		Assert.True(JWinMgr.InUIRect(150f, 150f));
		Assert.False(JWinMgr.InUIRect(400f, 150f));

		// A press in the window (mouse y counts from the bottom) holds the UI until it is released,
		// even after the window's rect is gone.
		Input.mousePosition = new Vector3(150f, Screen.height - 150f, 0f);
		Input.SetMouseButtonDown(0, true);
		PlayerLoop.RunFrame();
		// While the press that began in the window is held, every point counts as UI, even (600,
		// 600), far outside the rect.
		Assert.True(JWinMgr.InUIRect(600f, 600f));
		Input.SetMouseButtonUp(0, true);
		PlayerLoop.RunFrame();
		// After the release and a frame in which no window was drawn, the window's own rect no
		// longer counts either.
		Assert.False(JWinMgr.InUIRect(150f, 150f));

		// A press outside the window does not.
		JWinMgr.Window(7, rect, null, "Venster", null);
		Input.mousePosition = new Vector3(600f, Screen.height - 600f, 0f);
		Input.SetMouseButtonDown(0, true);
		PlayerLoop.RunFrame();
		Assert.False(JWinMgr.InUIRect(600f, 600f));
		Input.SetMouseButtonUp(0, true);
		PlayerLoop.RunFrame();

		// MoveToFront waits for that window to be drawn.
		FieldInfo moveToFront = typeof(JWinMgr).GetField("moveToFront", BindingFlags.NonPublic | BindingFlags.Instance);
		JWinMgr.MoveToFront(7);
		JWinMgr.Window(3, rect, null, "Ander", null);
		// Drawing window 3 leaves the request for 7 pending. Only drawing window 7 itself clears
		// it.
		Assert.Equal(7, moveToFront.GetValue(mgr));
		JWinMgr.Window(7, rect, null, "Venster", null);
		Assert.Equal(-1, moveToFront.GetValue(mgr));
	}

	private static string Message()
	{
		// Reads JResearchPointsMgr's private static message field, the hover text that
		// OnMouseEnter and OnMouseExit set and clear.
		return (string)typeof(JResearchPointsMgr).GetField("message", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
	}

	[Fact]
	public void ResearchTagsShowTheirMeasurementsWhileHovered()
	{
		JScenario scenario = TestScene.LoadSample(true);
		GameObject tagPrefab = New("ResearchTag");
		tagPrefab.AddComponent<BoxCollider>();
		tagPrefab.AddComponent<JDisplayTag>();
		JResearchPointsMgr mgr = Add<JResearchPointsMgr>(m => m.tagPrefab = tagPrefab);
		// Tile (20, 50) lies in cell (0, 0), since 20 is below 64, which the DoSuccessionAtCell
		// calls below rely on.
		JResearchPoint point = new JResearchPoint { x = 20, y = 50 };
		point.measurements.Add(new JResearchPoint.Measurement { researchType = EResearchTypes.BodemSamenstelling, year = 2010 });
		point.measurements.Add(new JResearchPoint.Measurement { researchType = EResearchTypes.VoedselGraad, year = 2011 });
		scenario.progress.AddResearchPoint(point);
		PlayerLoop.RunFrame();

		GameObject tag = Assert.Single(Children(mgr.transform)).gameObject;
		Assert.Same(point, tag.GetComponent<JDisplayTag>().point);
		// The tag stands at the tile centre: 20 * 20 + 10 = 410 and 50 * 20 + 10 = 1010, at the
		// terrain height there.
		Assert.Equal(new Vector3(410f, scenario.data.GetHeight(20, 50), 1010f), tag.transform.position);

		// The last measurement shows first; unmeasured ones say so.
		tag.SendMessage("OnMouseEnter");
		Assert.Equal("VoedselGraadJaar 2011\nData nog niet beschikbaar\n\nBodemSamenstellingJaar 2010\nData nog niet beschikbaar\n", Message());

		// Measuring happens once, in the point's own cell, at the research costs.
		Assert.Equal(0, JResearchPointsMgr.DoSuccessionAtCell(1, 0));
		Assert.Equal(180, JResearchPointsMgr.DoSuccessionAtCell(0, 0));
		Assert.Equal(0, JResearchPointsMgr.DoSuccessionAtCell(0, 0));
		JTerrainData data = scenario.data;
		// The soil measurement lists four parameters, each followed by a newline.
		string soil = "Zand: " + data.GetData(EParamTypes.Zand, 20, 50) + "\nKlei: " + data.GetData(EParamTypes.Klei, 20, 50)
			+ "\nSilt: " + data.GetData(EParamTypes.Silt, 20, 50) + "\nVeen: " + data.GetData(EParamTypes.Veen, 20, 50) + "\n";
		Assert.Equal(soil, point.measurements[0].msg);
		Assert.StartsWith("VoedselRijkdom: " + data.GetData(EParamTypes.VoedselRijkdom, 20, 50) + "\nPH: ", point.measurements[1].msg);

		tag.SendMessage("OnMouseEnter");
		// Hovering again rebuilds the message from the now-filled msg values instead of reusing
		// the old text.
		Assert.EndsWith("\n\nBodemSamenstellingJaar 2010\n" + soil, Message());
		tag.SendMessage("OnMouseExit");
		Assert.Null(Message());

		// A removed point loses its tag and its message.
		tag.SendMessage("OnMouseEnter");
		// Removing the point while its tag is hovered clears the message during the next frame,
		// along with the tag.
		scenario.progress.RemoveResearchPoint(point);
		PlayerLoop.RunFrame();
		Assert.Null(Message());
		Assert.Empty(Children(mgr.transform));
	}

	[Fact]
	public void RenderTagGivesA256Texture()
	{
		Material background = new Material();
		Font font = new Font();
		font.material = new Material();
		JRenderTag renderTag = Add<JRenderTag>(r =>
		{
			r.renderCamera = r.gameObject.AddComponent<Camera>();
			r.backgroundColour = background;
			r.title = New("TagTitel").AddComponent<TextMesh>();
			r.title.font = font;
			r.content = New("TagInhoud").AddComponent<TextMesh>();
			r.content.font = font;
		});
		// The render camera ends up switched off after creation, so it only draws when RenderTag
		// asks it to.
		Assert.False(renderTag.renderCamera.enabled);

		Texture2D texture = null;
		JRenderTag.RenderTag(new Color(1f, 0f, 0f, 1f), "Titel", "Inhoud", ref texture);
		Assert.Equal(256, texture.width);
		Assert.Equal(256, texture.height);
		Assert.Equal("Titel", renderTag.title.text);
		Assert.Equal("Inhoud", renderTag.content.text);
		Assert.Equal(new Color(1f, 0f, 0f, 1f), background.color);
		// RenderTag sets the background material to the given colour and the font material to
		// black.
		Assert.Equal(Color.black, font.material.color);

		// A texture of the right size is reused; one of another size is destroyed and replaced.
		Texture2D kept = texture;
		JRenderTag.RenderTag(new Color(0f, 0f, 1f, 1f), "Titel", "Inhoud", ref texture);
		Assert.Same(kept, texture);
		// A 128 by 128 texture does not match the 256 size, so RenderTag destroys it, which the ==
		// null check confirms, and hands back a new 256 texture through the ref.
		Texture2D small = texture = new Texture2D(128, 128, TextureFormat.RGB24, false);
		JRenderTag.RenderTag(new Color(0f, 0f, 1f, 1f), "Titel", "Inhoud", ref texture);
		Assert.NotSame(small, texture);
		Assert.Equal(256, texture.width);
		Assert.True(small == null);
	}

	// The sample, the scene's elements and a new tile with a tree, an object, an extra layer and a
	// detail on tiles (10, 50) and (11, 50) of cell (0, 0).
	private JCellData CellScene(out JScenario scenario)
	{
		scenario = TestScene.LoadSample(true);
		Mesh unit = new Mesh();
		// A single triangle spanning (0, 0, 0) to (1, 0, 1), used as both the house mesh and the
		// object mesh, so merged vertex counts go up by 3 per copy.
		unit.vertices = new[] { Vector3.zero, new Vector3(1f, 0f, 0f), new Vector3(0f, 0f, 1f) };
		unit.triangles = new[] { 0, 1, 2 };
		GameObject house = New("Huis");
		house.AddComponent<MeshFilter>().sharedMesh = unit;
		house.AddComponent<MeshRenderer>().sharedMaterial = new Material { name = "Baksteen" };
		GameObject thing = New("Object");
		thing.AddComponent<MeshFilter>().sharedMesh = unit;
		thing.AddComponent<MeshRenderer>().sharedMaterial = new Material();
		GameObject animal = New("Koe");
		animal.AddComponent<JAnimal>();
		Add<JElements>(e =>
		{
			e.animalPrefabs = new[] { animal };
			e.buildingPrefabs = new[] { house };
			e.treePrototypes = new[] { New("Boom") };
			e.objectPrefabs = new[] { thing };
			e.detailPrototypes = new[] { new DetailPrototype() };
			e.layerPrototypes = new[] { new JXTEExtraTileLayerPrototype { material = new Material() } };
		});

		JCellData cell = scenario.data.GetCell(0, 0);
		JXVegetation veg = cell.GetVegetation(10, 50);
		// The new tile gets the next index in the vegetation's tile array and is appended to that
		// array before it is assigned to tiles (10, 50) and (11, 50).
		JXTerrainTile tile = new JXTerrainTile { index = veg.tiles.Length, vegetation = veg, am0 = 0.25f, am1 = 0.5f, am2 = 0.125f };
		tile.trees = new[] { new JXTerrainTileTreeData { x = 0.5f, y = 0.5f, minHeight = 2f, maxHeight = 2f, minWidthVariance = 1f, maxWidthVariance = 1f } };
		tile.objects = new[] { new JXTerrainTileObjectData { x = 0.5f, y = 0.5f, minHeight = 1f, maxHeight = 1f, minWidthVariance = 1f, maxWidthVariance = 1f } };
		tile.extraLayers = new[] { 0 };
		tile.detailCounts = new[] { 3 };
		veg.tiles = veg.tiles.Concat(new[] { tile }).ToArray();
		cell.SetVegetation(10, 50, tile);
		cell.SetVegetation(11, 50, tile);
		return cell;
	}

	// Runs a frame of the terrain, shown around the camera, and gives the shown objects by name.
	private static Dictionary<string, GameObject[]> Show(JRenderTerrain terrain)
	{
		PlayerLoop.RunFrame();
		// Runs one frame first, so the terrain has rebuilt around the camera before its objects
		// are grouped by name. A name shared by several objects maps to all of them.
		return Children(Objects(terrain).transform).GroupBy(t => t.name).ToDictionary(g => g.Key, g => g.Select(t => t.gameObject).ToArray());
	}

	[Fact]
	public void CellShowsItsElementsBuildingsAndAnimals()
	{
		JScenario scenario;
		JCellData cell = CellScene(out scenario);
		JCellData buildingCell;
		// The building at world (600, 800) lies on tile (30, 40), inside cell (0, 0), so
		// AddBuilding reports that cell.
		scenario.data.AddBuilding(out buildingCell, new Vector3(600f, 5f, 800f), Quaternion.identity, Vector3.one, JElements.GetBuildingWrapper("Huis"));
		Assert.Same(cell, buildingCell);
		// The null parent adds the animal before the terrain exists; the later AddAnimal call
		// passes the shown parent.
		cell.AddAnimal(null, EAnimalTypes.FrieseKoe, 12, 52);
		MainCamera().transform.position = new Vector3(1000f, 500f, 1000f);
		JRenderTerrain terrain = ShownTerrain(4);
		Dictionary<string, GameObject[]> shown = Show(terrain);

		// The sample's 2 by 2 cells are one block, on the terrain and its collider.
		TerrainData data = terrain.GetComponent<Terrain>().terrainData;
		Assert.Same(data, terrain.GetComponent<TerrainCollider>().terrainData);
		// With a block size of 4 the whole sample of 2 by 2 cells fits in one block: 128 tiles *
		// 20 = 2560 wide, and 400 high.
		Assert.Equal(new Vector3(2560f, 400f, 2560f), data.size);
		Assert.True(cell.isVisible);
		// Each cell gives 256 height samples per side, 4 per tile, and the two cells share one
		// edge: 2 * 256 + 1 = 513.
		float[,] heights = data.GetHeights(0, 0, 513, 513);
		Assert.Equal(cell.getHiResHeight(120, 200) / JTerrainData.VERTICAL_SCALE, heights[200, 120]);
		Assert.Equal(scenario.data.GetCell(1, 1).getHiResHeight(3, 250) / JTerrainData.VERTICAL_SCALE, heights[256 + 250, 256 + 3]);
		float[,,] alpha = data.GetAlphamaps(0, 0, 128, 128);
		Assert.Equal(0.5f, alpha[50, 10, 1]);
		// Layer 3 takes what am0, am1 and am2 leave over: 1 - 0.25 - 0.5 - 0.125 = 0.125.
		Assert.Equal(0.125f, alpha[50, 11, 3]);
		JXTerrainTile sampleTile = scenario.data.GetCell(1, 1).GetVegetationTile(5, 6);
		Assert.Equal(1f - sampleTile.am0 - sampleTile.am1 - sampleTile.am2, alpha[64 + 6, 64 + 5, 3]);
		int[,] details = data.GetDetailLayer(0, 0, 128, 128, 0);
		Assert.Equal(3, details[50, 10]);
		Assert.Equal(0, details[50, 12]);
		Assert.Equal(2, data.treeInstances.Length);
		// Trees sit at tile plus the tile offset, normalised over the 128 tiles: (10 + 0.5) / 128.
		Assert.Equal(10.5f / 128f, data.treeInstances[0].position.x, 5);
		Assert.Equal(50.5f / 128f, data.treeInstances[0].position.z, 5);

		Assert.Equal(new[] { "Koe(Clone)", "buildings Baksteen", "objects Object", "sticker0:0", "water 0:0", "water 0:1", "water 1:0" }, shown.Keys.OrderBy(n => n, StringComparer.Ordinal).ToArray());
		// Both objects are merged into one mesh, in world units.
		Vector3[] objects = shown["objects Object"][0].GetComponent<MeshFilter>().sharedMesh.vertices;
		Assert.Equal(6, objects.Length);
		// The object's unit triangle is scaled to a tile's 20 units, so its origins land at 10 *
		// 20 + 10 = 210 and 11 * 20 + 10 = 230.
		Assert.Contains(objects, v => v.x == 210f && v.z == 1010f);
		Assert.Contains(objects, v => v.x == 230f && v.z == 1010f);
		// The extra layer covers the two new tiles, with 25 vertices each.
		Assert.Equal(2 * 25, shown["sticker0:0"][0].GetComponent<MeshFilter>().sharedMesh.vertexCount);
		GameObject houses = shown["buildings Baksteen"][0];
		// Shown buildings go on layer 12, and water on layer 4 below.
		Assert.Equal(12, houses.layer);
		Assert.Contains(houses.GetComponent<MeshFilter>().sharedMesh.vertices, v => v.Equals(new Vector3(600f, 5f, 800f)));
		Transform cow = shown["Koe(Clone)"][0].transform;
		Assert.Equal(12, cow.GetComponent<JAnimal>().animalData.x);
		// The cow stands at the centre of tile (12, 52): 12 * 20 + 10 = 250 and 52 * 20 + 10 =
		// 1050.
		Assert.Equal(250f, cow.position.x);
		Assert.Equal(1050f, cow.position.z);
		GameObject water = shown["water 1:0"][0];
		Assert.Equal(4, water.layer);
		Assert.Equal(new Vector3(1280f, 0f, 0f), water.transform.position);
		// The water mesh is built in tile units and scaled by 20 in x and z, with its origin at
		// the corner of cell (1, 0).
		Assert.Equal(new Vector3(20f, 1f, 20f), water.transform.localScale);
		Assert.Equal(scenario.data.GetCell(1, 0).MakeWaterMesh().vertices, water.GetComponent<MeshFilter>().sharedMesh.vertices);

		// While the cell is shown a new animal is placed at once.
		cell.AddAnimal(Objects(terrain), EAnimalTypes.FrieseKoe, 20, 20);
		Assert.Equal(2, Show(terrain)["Koe(Clone)"].Length);

		// A changed tile shows its new tree and object the next frame.
		cell.SetVegetation(12, 50, cell.GetVegetationTile(10, 50));
		shown = Show(terrain);
		Assert.Equal(3, data.treeInstances.Length);
		// Tile (12, 50) now adds a third triangle to the merged mesh: 3 * 3 = 9 vertices.
		Assert.Equal(9, shown["objects Object"][0].GetComponent<MeshFilter>().sharedMesh.vertexCount);
		Assert.Equal(3, data.GetDetailLayer(12, 50, 1, 1, 0)[0, 0]);

		// Tiles set back to one without details leave no grass.
		for (int x = 10; x < 13; x++)
			cell.SetVegetation(x, 50, cell.GetVegetationTile(13, 50));
		Show(terrain);
		// Rewriting tiles that had 3 details each must also clear those counts, not only skip
		// them.
		Assert.Equal(0, data.GetDetailLayer(10, 50, 3, 1, 0).Cast<int>().Sum());

		// The export gives the building back in world units.
		StringWriter text = new StringWriter();
		XmlTextWriter writer = new XmlTextWriter(text);
		writer.WriteStartElement("buildings");
		// ExportBuildings raises id before writing, so starting at 4 the house is written as id 5
		// and id ends at 5.
		int id = 4;
		cell.ExportBuildings(writer, ref id);
		writer.WriteEndElement();
		writer.Flush();
		Assert.Equal(5, id);
		Assert.Contains("<building id=\"5\" name=\"Huis\" position=\"" + JUtil.V3ToStr(new Vector3(600f, 5f, 800f)) + "\"", text.ToString());
	}

	// With a block of one cell, the cell the camera leaves is hidden, and freed once hidden long
	// enough unless it holds unsaved changes.
	[Fact]
	public void TerrainFollowsTheCameraAndFreesHiddenCells()
	{
		JScenario scenario;
		JCellData changed = CellScene(out scenario);
		JCellData cell = scenario.data.GetCell(1, 0);
		Camera camera = MainCamera();
		// Camera over tile (30, 30) of cell (0, 0). With a block size of 1, only that cell is
		// shown and the terrain stays at the origin.
		camera.transform.position = new Vector3(600f, 500f, 600f);
		JRenderTerrain terrain = ShownTerrain(1);
		Assert.Contains("objects Object", Show(terrain).Keys);
		Assert.False(cell.isVisible);
		Assert.Equal(Vector3.zero, terrain.transform.position);

		// x = 1900 is tile 94, in cell (1, 0). The terrain moves to that cell's origin, 64 * 20 =
		// 1280, and cell (0, 0) is hidden.
		camera.transform.position = new Vector3(1900f, 500f, 600f);
		Assert.Equal(new[] { "water 1:0" }, Show(terrain).Keys.ToArray());
		Assert.Equal(new Vector3(1280f, 0f, 0f), terrain.transform.position);
		Assert.False(changed.isVisible);
		Assert.True(cell.isVisible);

		camera.transform.position = new Vector3(1900f, 500f, 1900f);
		// Cell (1, 1) shows no objects, and cell (1, 0) is hidden in turn.
		Assert.Empty(Show(terrain));
		Assert.False(cell.isVisible);
		// Runs frames until more than 61 seconds of game time have passed since cell (1, 0) was
		// hidden.
		for (float hidden = Time.time; Time.time < hidden + 61f; )
			PlayerLoop.RunFrame();
		Assert.False(cell.isLoaded);
		// The changed cell stays loaded although hidden, and cell (1, 1) stays loaded because it
		// is the one shown.
		Assert.True(changed.isLoaded);
		Assert.True(scenario.data.GetCell(1, 1).isLoaded);
	}

	[Fact]
	public void GrazersOfTheYearAppearOnShownCells()
	{
		JScenario scenario;
		JCellData cell = CellScene(out scenario);
		const EActionTypes grazing = EActionTypes.BegrazenKoeienIntJaarRond;
		scenario.actions[grazing] = new JScenario.ActionInfo { action = grazing };
		JXVegetation vegetation = cell.GetVegetation(30, 20);
		// The tile's vegetation must accept the grazing measure, or the measure map entries below
		// would have no effect.
		vegetation.acceptableMeasures = vegetation.acceptableMeasures.Concat(new[] { grazing }).ToArray();
		for (int x = 20; x < 40; x++)
			scenario.progress.GetMeasureMap(grazing).GetCell(0, 0).Set(x, 20, (int)grazing & 15);
		Add<JDoSuccession>();
		MainCamera();
		JRenderTerrain terrain = ShownTerrain(4);
		Assert.False(Show(terrain).ContainsKey("Koe(Clone)"));

		// Running a year through JDoSuccession places the grazers, 5 of them, all on row 20 where
		// the measure was painted.
		TestScene.RunYear(scenario);
		GameObject[] cows = Show(terrain)["Koe(Clone)"];
		Assert.Equal(5, cows.Length);
		Assert.All(cows, c => Assert.Equal(20, c.GetComponent<JAnimal>().animalData.y));
	}

	[Fact]
	public void HouseEditModeGivesEachBuildingAHandle()
	{
		JScenario scenario;
		JCellData cell = CellScene(out scenario);
		JCellData.BuildingData building = scenario.data.AddBuilding(out _, new Vector3(600f, 5f, 800f), Quaternion.Euler(0f, 90f, 0f), Vector3.one, JElements.GetBuildingWrapper("Huis"));
		// Edit mode is static and is reset in Dispose. In this mode each building is shown as its
		// own clone with a handle instead of a merged mesh.
		JConfig.editHouses = true;
		MainCamera();

		GameObject house = Assert.Single(Show(ShownTerrain(4))["Huis(Clone)"]);
		JBuildingHandle handle = house.GetComponent<JBuildingHandle>();
		Assert.Same(building, handle.data);
		Assert.Equal("BuildingHandle", house.tag);
		Assert.Equal(12, house.layer);
		Assert.Equal(new Vector3(600f, 5f, 800f), house.transform.localPosition);
		// The collider's size follows the unit mesh's bounds, which run from (0, 0, 0) to (1, 0,
		// 1).
		Assert.Equal(new Vector3(1f, 0f, 1f), house.GetComponent<BoxCollider>().size);
	}

	[Fact]
	public void DitchSinksTheHeightmapAndHoldsWater()
	{
		JScenario scenario = TestScene.LoadSample(true);
		JCellData cell = scenario.data.GetCell(0, 0);
		float[,] map = new float[257, 257];
		cell.GenerateHeightmap();
		cell.CopyHeightmap(map, 0, 0);
		// Heightmap entries are [row, column], with 4 samples per tile. Index 44 * 4 + 2 is the
		// centre sample of tile (30, 44), inside the ditch, and row 40 is dry land.
		float ditch = map[44 * 4 + 2, 30 * 4 + 2];
		float land = map[40 * 4 + 2, 30 * 4 + 2];
		Vector3[] water = cell.MakeWaterMesh().vertices;
		Assert.Contains(water, v => v.x == 30f && v.z == 44f);
		// Each corner of the water is one vertex, at that corner's water level.
		Assert.Equal(water.Length, water.Select(v => (v.x, v.z)).Distinct().Count());
		float[,] level = (float[,])typeof(JCellData).GetField("waterHeightMap", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(cell);
		// The private waterHeightMap is indexed [z, x] in tile corners, and every water vertex
		// must lie at its corner's level.
		Assert.All(water, v => Assert.Equal(level[(int)v.z, (int)v.x], v.y));

		// Filling the ditch (depth 2) raises it by 2 * 0.2 + 1.5 and dries it up.
		for (int x = 8; x < 64; x++)
			cell.SetSpecial(x, 44, 0, 0x7);
		cell.CopyHeightmap(map, 0, 0);
		// Heights are stored as fractions of the 400 height range: 1.9 / 400 of a rise at the
		// ditch, while the dry land sample stays the same.
		Assert.Equal(1.9f / 400f, map[44 * 4 + 2, 30 * 4 + 2] - ditch, 5);
		Assert.Equal(land, map[40 * 4 + 2, 30 * 4 + 2]);
		// Once the ditch is filled, no water corner remains at (30, 44).
		Assert.DoesNotContain(cell.MakeWaterMesh().vertices, v => v.x == 30f && v.z == 44f);
	}
}
