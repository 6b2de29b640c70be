using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One 64x64 section of brush strengths (0..100) of JEditAreas.
/// </summary>
public class JEditArea : MonoBehaviour
{
	private JTerrainData data;
	
	// Terrain coordinates of the section's first point.
	private int ox;
	private int oy;
	
	private int[,] values = new int[JTerrainData.CELL_SIZE, JTerrainData.CELL_SIZE];
	private int nonZeroCount;
	
	private Mesh mesh;
	
	public void ProcessPoints(JEditAreas.ProcessPoint handler)
	{
		for (int y = 0; y < JTerrainData.CELL_SIZE; ++y)
		{
			for (int x = 0; x < JTerrainData.CELL_SIZE; ++x)
			{
				if (values[y, x] != 0)
				{
					handler(ox + x, oy + y, values[y, x]);
				}
			}
		}
	}
	
	public void GenerateMesh()
	{
		if (mesh == null)
		{
			mesh = new Mesh();
			GetComponent<MeshFilter>().sharedMesh = mesh;
		}
		
		List<Vector3> vertices = new List<Vector3>();
		List<Vector2> uv = new List<Vector2>();
		List<int> indices = new List<int>();
		
		float delta = 0.1f;
		int index = 0;
		
		for (int y = 0; y < JTerrainData.CELL_SIZE; ++y)
		{
			for (int x = 0; x < JTerrainData.CELL_SIZE; ++x)
			{
				int v = values[y, x];
				if (v > 0)
				{
					// Same 10 x 10 atlas as the brush preview of JEditAreas.
					int type = (v - 1) % 10;
					int brush = 9 - ((v - 1) / 10);
					
					uv.Add(new Vector2(delta * (type + 0), delta * (brush + 0)));
					uv.Add(new Vector2(delta * (type + 1), delta * (brush + 0)));
					uv.Add(new Vector2(delta * (type + 0), delta * (brush + 1)));
					uv.Add(new Vector2(delta * (type + 1), delta * (brush + 1)));
					
					// The section's GameObject sits at its offset, so vertices are local to it.
					vertices.Add(new Vector3(x + 0, data.GetCornerHeight(ox + x + 0, oy + y + 0), y + 0));
					vertices.Add(new Vector3(x + 1, data.GetCornerHeight(ox + x + 1, oy + y + 0), y + 0));
					vertices.Add(new Vector3(x + 0, data.GetCornerHeight(ox + x + 0, oy + y + 1), y + 1));
					vertices.Add(new Vector3(x + 1, data.GetCornerHeight(ox + x + 1, oy + y + 1), y + 1));
					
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
		mesh.Clear();
		if (index == 0)
			return;
		mesh.vertices = vertices.ToArray();
		mesh.uv = uv.ToArray();
		mesh.triangles = indices.ToArray();
		mesh.RecalculateNormals();
	}
	
	public void SetOffset(JTerrainData data, int sx, int sy)
	{
		this.data = data;
		ox = sx << JTerrainData.CELL_SIZE2EXP;
		oy = sy << JTerrainData.CELL_SIZE2EXP;
	}
	
	public void Set(int x, int y, int v)
	{
		if (values[y, x] != 0)
			nonZeroCount--;
		values[y, x] = v;
		if (v != 0)
			nonZeroCount++;
	}
	
	public void Add(int x, int y, int v)
	{
		Set(x, y, Mathf.Min(100, values[y, x] + v));
	}
	
	/// <summary>
	/// Returns false once the whole section is 0; JEditAreas then forgets the section, so its
	/// GameObject goes too.
	/// </summary>
	public bool Sub(int x, int y, int v)
	{
		Set(x, y, Mathf.Max(0, values[y, x] - v));
		if (nonZeroCount > 0)
			return true;
		Destroy(gameObject);
		return false;
	}
}
