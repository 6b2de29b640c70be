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
		
		// The section's GameObject sits at its offset, so vertices are local to it.
		JAreaMapCell.FillMesh(mesh, (x, y) => values[y, x], (x, y) => data.GetCornerHeight(ox + x, oy + y));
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
