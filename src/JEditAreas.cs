/*
 * Paints per-cell strength values (0 to 100) onto the terrain grid under the mouse and shows a
 * brush preview mesh. Update raycasts the cursor onto the terrain, turns the hit into a cell (xc,
 * yc), rebuilds the preview when that cell changes, and on a left click adds, or with Shift
 * subtracts, strength over the brush circle. The values live in JEditArea children, one per 64×64
 * sector, created on first write and held in the areas array. EnableSelecting sets the brush and
 * shows the object. Enabling it calls ScenarioChanged, which rebinds to the current scenario's
 * data and discards all painted sectors.
 */
using System.Collections.Generic;
using UnityEngine;

public class JEditAreas : MonoBehaviour
{
	/// <summary>
	/// Callback that ProcessPoints passes on to each existing sector.
	/// </summary>
	public delegate void ProcessPoint(int x, int y, int strength);
	public GameObject areaPrefab;
	
	public JEditor editor;
	
	public JTerrainData data;
	
	/// <summary>
	/// Last instance to run Awake, for global access.
	/// </summary>
	public static JEditAreas self;
	
	private int strength = 100;

	private int radius;
	private bool smooth;
	private bool absolute;
	public bool limitToNeedSuccession;

	/// <summary>
	/// Brush centre cell; -1 in xc marks it unset.
	/// </summary>
	private int xc;
	private int yc;
	
	private Mesh mesh;
	public JEditArea[,] areas;

    public string debugStr = string.Empty;

	/// <summary>
	/// Visits only sectors that have been painted; empty sectors are skipped.
	/// </summary>
	public void ProcessPoints(ProcessPoint handler)
	{
		foreach (var d1 in areas)
		{
			if (d1 != null)
			{
				d1.ProcessPoints(handler);
			}
		}
	}
	
	/// <summary>
	/// Builds the preview: one textured quad per cell inside the brush circle, clipped to the grid.
	/// </summary>
	void GenerateMesh()
	{
		if (data == null)
			return;

		// The bounding square is clamped so the loop never reads outside the grid.
		int x1 = Mathf.Max(0, xc - radius);
		int x2 = Mathf.Min(data.width - 1, xc + radius);
		int y1 = Mathf.Max(0, yc - radius);
		int y2 = Mathf.Min(data.height - 1, yc + radius);
		
		List<Vector3> vertices = new List<Vector3>();
		List<Vector2> uv = new List<Vector2>();
		List<int> indices = new List<int>();
		
		float delta = 0.1f;
		int index = 0;
		// Without smoothing every cell keeps this value; with smoothing it is overwritten per
		// cell.
		int iStrength = strength; // 現在のstrengthを使用する
		// With radius 0 only the centre cell is covered, so falloff is skipped.
		bool useSmooth = radius == 0 ? false : smooth;
		
		for (int y = y1; y <= y2; ++y)
		{
			for (int x = x1; x <= x2; ++x)
			{
				// 引き継ぎが必要ならば
				if (limitToNeedSuccession)
				{
					if (!data.NeedCalculateSuccession(x, y))
						continue;
				}
				int dist = (xc - x) * (xc - x) + (yc - y) * (yc - y);
				if (dist <= radius * radius)
				{
					if (useSmooth && radius > 0)
					{
						// Linear falloff on squared distance, e.g. radius 4, dist 8 gives r 0.5,
						// so strength 100 becomes 50; the rim (dist == radius²) gives 0 and is not
						// drawn.
						float r = 1.0f - (float)dist / (float)(radius * radius);
						iStrength = (int)(r * strength);
					}
					
					// Quads stop being added for a row once 64000 vertices exist, which keeps the
					// mesh below the 16-bit index limit.
					if (iStrength > 0)
					{
						// 万一上限を超えることがあったら...
						if (index >= 64000)
							break;
						
						// Picks a tile in a 10×10 UV atlas: strength 100 gives type 9, brush row
						// 0; strength 1 gives type 0, row 9.
						int type = (iStrength - 1) % 10;
						int brush = 9 - ((iStrength - 1) / 10);
						
						uv.Add(new Vector2(delta * (type + 0), delta * (brush + 0)));
						uv.Add(new Vector2(delta * (type + 1), delta * (brush + 0)));
						uv.Add(new Vector2(delta * (type + 0), delta * (brush + 1)));
						uv.Add(new Vector2(delta * (type + 1), delta * (brush + 1)));
						
						// Corners follow the terrain's corner heights, so the quad lies on the
						// ground.
						vertices.Add(new Vector3(x + 0, data.GetCornerHeight(x + 0, y + 0), y + 0));
						vertices.Add(new Vector3(x + 1, data.GetCornerHeight(x + 1, y + 0), y + 0));
						vertices.Add(new Vector3(x + 0, data.GetCornerHeight(x + 0, y + 1), y + 1));
						vertices.Add(new Vector3(x + 1, data.GetCornerHeight(x + 1, y + 1), y + 1));
						
						// Two triangles share the diagonal between vertices 1 and 2.
						indices.Add(index + 1);
						indices.Add(index + 0);
						indices.Add(index + 2);
						
						indices.Add(index + 1);
						indices.Add(index + 2);
						indices.Add(index + 3);
						
						index += 4;
					}
				}
			}
		}
		// Clearing first means an empty brush leaves no stale preview.
		mesh.Clear();
		if (index == 0)
			return;
		mesh.vertices = vertices.ToArray();
		mesh.uv = uv.ToArray();
		mesh.triangles = indices.ToArray();
		mesh.RecalculateNormals();
	}

	/// <summary>
	/// Applies the brush over the same circle as the preview.
	/// </summary>
	void AddOrSubstract(bool isAdding)
	{
		if (data == null)
			return;
		
		int x1 = Mathf.Max(0, xc - radius);
		int x2 = Mathf.Min(data.width - 1, xc + radius);
		int y1 = Mathf.Max(0, yc - radius);
		int y2 = Mathf.Min(data.height - 1, yc + radius);
		bool useSmooth = radius == 0 ? false : smooth;
		
		for (int y = y1; y <= y2; ++y)
		{
			for (int x = x1; x <= x2; ++x)
			{
				// 引き継ぎが必要ならば
				if (limitToNeedSuccession)
				{
					if (!data.NeedCalculateSuccession(x, y))
						continue;
				}

				int dist = (xc - x) * (xc - x) + (yc - y) * (yc - y);
				if (dist <= radius * radius)
				{
					int iStrength = strength;
					if (useSmooth && radius > 0)
					{
						float r = 1.0f - (float)dist / (float)(radius * radius);
						// Falloff is floored to tenths, so it can differ from the preview: with
						// radius 4 and dist 9, r is 0.4375, which gives 40 here but 43 in the
						// preview.
						iStrength = ((int)(10 * r)) * strength / 10;
					}
					
					if (iStrength > 0)
					{
						// In absolute mode adding overwrites the value and subtracting sets it to
						// 0.
						if (isAdding)
						{
							if (absolute)
								Set(x, y, iStrength);
							else 
								Add(x, y, iStrength);
						} else
						{
							if (absolute)
								Set(x, y, 0);
							else
								Subtract(x, y, iStrength);
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Needs a MeshFilter on the same object; the dynamic mesh is rebuilt whenever the cursor
	/// moves.
	/// </summary>
	void Awake()
	{
		JEditAreas.self = this;
		mesh = new Mesh();
		mesh.MarkDynamic();
		GetComponent<MeshFilter>().sharedMesh = mesh;
	}
	
	void Start()
	{
		// Starts hidden until EnableSelecting shows it.
		gameObject.SetActive(false);
	}
	
	void OnEnable()
	{
		// Each activation rebinds to the editor's current scenario.
		ScenarioChanged();
	}

	/// <summary>
	/// Sizes areas as [cHeight, cWidth] sectors and destroys every child sector.
	/// </summary>
	void ScenarioChanged()
	{
		if (editor.scenario != null)
		{
			data = editor.scenario.data;
			areas = new JEditArea[data.cHeight, data.cWidth];
		} else
		{
			data = null;
			areas = null;
		}
		
		mesh.Clear();
		// A later hit on a non-negative cell counts as a move and rebuilds the preview.
		xc = -1;
		
		foreach (var t in transform)
		{
			GameObject.Destroy(((Transform)t).gameObject);
		}
	}
	
	/// <summary>
	/// Needs data to be set, because the array is resized from it.
	/// </summary>
	public void Clear()
	{
		foreach (var t in transform)
		{
			GameObject.Destroy(((Transform)t).gameObject);
		}
		
		this.areas = new JEditArea[data.cHeight, data.cWidth];
	}
	
	/// <summary>
	/// Rebuilds every sector mesh and then the cursor preview.
	/// </summary>
	public void Redraw()
	{
		foreach (var d1 in areas)
		{
			if (d1 != null)
			{
				d1.GenerateMesh();
			}
		}
		GenerateMesh();
	}
	
	public void EnableSelecting(int radius, float strength, bool smooth)
	{
		EnableSelecting(radius, strength, smooth, false, false);
	}
	
	public void EnableSelecting(int radius, float strength, bool smooth, bool needSuccession, bool absolute)
	{
		limitToNeedSuccession = needSuccession;
		gameObject.SetActive(true);
		this.radius = radius;
		// Converts a 0..1 fraction to 0..100, e.g. 0.456 becomes 46.
		this.strength = Mathf.Clamp(Mathf.RoundToInt(strength * 100), 0, 100);
		this.smooth = smooth;
		this.absolute = absolute;
	}
	
	/// <summary>
	/// Stores the value as given, without the scaling or clamp of EnableSelecting.
	/// </summary>
	public void SetIntStrength(int strength)
	{
		this.strength = strength;
	}
	
	public void DisableSelecting()
	{
		if (gameObject)
		{
			gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Overwrites one cell, creating its sector if needed.
	/// </summary>
	public void Set(int x, int y, int v)
	{
		// 引き継ぎが必要ならば
		if (limitToNeedSuccession)
		{
			if (!data.NeedCalculateSuccession(x, y))
				return;
		}

		// 地形に配置するための、セクター番号を算出する
		// 1023 => 15 (1024 / 64 = 16)
		int sx = x >> 6;
		int sy = y >> 6;
		
		// セクター内座標を算出する
		int ix = x & 0x3F;
		int iy = y & 0x3F;
		
		// sx and sy pick the 64×64 sector and ix and iy the cell inside it, e.g. x 130 gives sx 2
		// and ix 2.
		JEditArea area = areas[sy, sx];
		if (area == null)
		{
			// The new sector is placed at its first cell in local space and bound to data.
			GameObject go = (GameObject)Instantiate(areaPrefab);
			go.transform.parent = transform;
			go.transform.localPosition = new Vector3(sx << 6, 0, sy << 6);
			go.transform.localScale = Vector3.one;
			area = go.GetComponent<JEditArea>();
			area.SetOffset(data, sx, sy);
			areas[sy, sx] = area;
		}

		area.Set(ix, iy, v);
	}

	/// <summary>
	/// Same as Set but accumulates into the cell.
	/// </summary>
	public void Add(int x, int y, int v)
	{
		// 引き継ぎが必要ならば
		if (limitToNeedSuccession)
		{
			if (!data.NeedCalculateSuccession(x, y))
				return;
		}

		// 地形に配置するための、セクター番号を算出する
		// 1023 => 15 (1024 / 64 = 16)
		int sx = x >> 6;
		int sy = y >> 6;

		// セクター内座標を算出する
		int ix = x & 0x3F;
		int iy = y & 0x3F;

		JEditArea area = areas[sy, sx];
		if (area == null)
		{
			GameObject go = (GameObject)Instantiate(areaPrefab);
			go.transform.parent = transform;
			go.transform.localPosition = new Vector3(sx << 6, 0, sy << 6);
			go.transform.localScale = Vector3.one;
			area = go.GetComponent<JEditArea>();
			area.SetOffset(data, sx, sy);
			areas[sy, sx] = area;
		}
		
		area.Add(ix, iy, v);
	}

	/// <summary>
	/// 指定したブラシサイズ・指定強度の範囲を減らす
	/// </summary>
	/// <param name="x">X成分</param>
	/// <param name="y">Y成分</param>
	/// <param name="v">強度</param>
	public void Subtract(int x, int y, int v)
	{
		// 地形に配置するための、セクター番号を算出する
		// 1023 => 15 (1024 / 64 = 16)
		int sx = x >> 6;
		int sy = y >> 6;
		
		// セクター内座標を算出する
		int ix = x & 0x3F;
		int iy = y & 0x3F;
		
		// 参照を取得し、値を減らす
		JEditArea area = areas[sy, sx];
		if (area != null)
		{
			// A false result from Sub drops the sector from the array.
			if (!area.Sub(ix, iy, v))
			{
				areas[sy, sx] = null;
			}
		}
	}
	

	//-----------------------------------------------------------------
	// 以下ポイント保存用
	//-----------------------------------------------------------------
	
	public class PointData
	{
		public int x;
		public int y;
		public int strength;
	}
	
	public PointData[] GetPoints()
	{
		return new PointData[]{};
	}
	
	void OnGUIXXX()
	{
		GUI.Label(new Rect(Screen.width - 200, 0, 200, 800), debugStr);
	}

	void Update()
	{
		if (!JCamera.IsNear)
			return;
		
		Vector3 v = Input.mousePosition;
		if (JWinMgr.InUIRect(v.x, Screen.height - v.y) || Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))
		{
			mesh.Clear();
			xc = -1;
			return;
		}
		
		Ray ray = Camera.main.ScreenPointToRay(v);
		RaycastHit result;
		if (Physics.Raycast (ray, out result, 10000, (1 << 4) | (1 << 8)))
		{
			Vector3 location = result.point;
			
			// Each cell spans 20 world units; the cast truncates toward zero.
			int newxc = (int)(location.x / 20f);
			int newyc = (int)(location.z / 20f);
			
			if (xc != newxc || yc != newyc)
			{
				xc = newxc;
				yc = newyc;
				
				GenerateMesh();
			}
			if (Input.GetMouseButtonDown (0))
			{
				bool isAdding = !(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift));
				AddOrSubstract (isAdding);
			}
		}
	}
}
