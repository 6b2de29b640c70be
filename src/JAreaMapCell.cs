using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// One value per tile over the 64x64 tiles of a terrain cell.
/// </summary>
public abstract class JAreaMapCell
{
	protected const int CELL_SIZE = 64;

	public int cx;
	public int cy;

	/// <summary>
	/// True once a value differs from how the cell was made, loaded or copied.
	/// </summary>
	internal bool isChanged;

	/// <summary>
	/// Reads a cell element: cx, cy and, unless the cell is empty, its values row by row.
	/// </summary>
	public static JAreaMapCell LoadFromXML(XmlTextReader reader)
	{
		JAreaMapCell cell = new JAreaMapCell16(int.Parse(reader.GetAttribute("cx")), int.Parse(reader.GetAttribute("cy")));
		string values = reader.GetAttribute("values");
		if (values != null)
		{
			string[] parts = values.Split(',');
			for (int i = 0; i < parts.Length; i++)
				cell.Set(i % CELL_SIZE, i / CELL_SIZE, int.Parse(parts[i]));
		}
		cell.isChanged = false;
		JIOUtils.ReadUntilEndElement(reader, "cell");
		return cell;
	}

	/// <summary>
	/// Writes a cell element; an empty cell is written without values.
	/// </summary>
	public virtual void SaveToXml(XmlTextWriter writer)
	{
		writer.WriteStartElement("cell");
		writer.WriteAttributeString("cx", cx.ToString());
		writer.WriteAttributeString("cy", cy.ToString());
		if (!IsEmpty())
		{
			string[] parts = new string[CELL_SIZE * CELL_SIZE];
			for (int y = 0; y < CELL_SIZE; y++)
				for (int x = 0; x < CELL_SIZE; x++)
					parts[x + y * CELL_SIZE] = Get(x, y).ToString();
			writer.WriteAttributeString("values", string.Join(",", parts));
		}
		writer.WriteEndElement();
	}

	public abstract int Get(int x, int y);

	public abstract void Set(int x, int y, int v);

	public virtual void Clear(int x, int y)
	{
		Set(x, y, 0);
	}

	/// <summary>
	/// Counts the tiles holding value.
	/// </summary>
	public virtual int GetCount(int value)
	{
		int count = 0;
		for (int y = 0; y < CELL_SIZE; y++)
			for (int x = 0; x < CELL_SIZE; x++)
				if (Get(x, y) == value)
					count++;
		return count;
	}

	/// <summary>
	/// True when no tile holds a value above 0.
	/// </summary>
	public virtual bool IsEmpty()
	{
		for (int y = 0; y < CELL_SIZE; y++)
			for (int x = 0; x < CELL_SIZE; x++)
				if (Get(x, y) > 0)
					return false;
		return true;
	}

	/// <summary>
	/// Fills the mesh with one quad per tile of value 1 or more, in the cell's local tile
	/// coordinates on the terrain's corner heights. The uv picks the value's square of a 10 x 10
	/// atlas the way JEditAreas picks a strength: 1 is column 0, row 9.
	/// </summary>
	public virtual void GenerateMeshShowOnePlus(JCellData cell, Mesh mesh)
	{
		FillMesh(mesh, Get, cell.GetCornerHeight);
	}

	/// <summary>
	/// The quads of GenerateMeshShowOnePlus for the 64x64 values that value(x, y) gives, with the
	/// corner heights that cornerHeight(x, y) gives; JEditArea shows its section the same way.
	/// </summary>
	internal static void FillMesh(Mesh mesh, Func<int, int, int> value, Func<int, int, float> cornerHeight)
	{
		List<Vector3> vertices = new List<Vector3>();
		List<Vector2> uv = new List<Vector2>();
		List<int> indices = new List<int>();

		float delta = 0.1f;
		int index = 0;

		for (int y = 0; y < CELL_SIZE; y++)
		{
			for (int x = 0; x < CELL_SIZE; x++)
			{
				int v = value(x, y);
				if (v < 1)
					continue;

				int type = (v - 1) % 10;
				int row = 9 - ((v - 1) / 10);

				uv.Add(new Vector2(delta * (type + 0), delta * (row + 0)));
				uv.Add(new Vector2(delta * (type + 1), delta * (row + 0)));
				uv.Add(new Vector2(delta * (type + 0), delta * (row + 1)));
				uv.Add(new Vector2(delta * (type + 1), delta * (row + 1)));

				vertices.Add(new Vector3(x + 0, cornerHeight(x + 0, y + 0), y + 0));
				vertices.Add(new Vector3(x + 1, cornerHeight(x + 1, y + 0), y + 0));
				vertices.Add(new Vector3(x + 0, cornerHeight(x + 0, y + 1), y + 1));
				vertices.Add(new Vector3(x + 1, cornerHeight(x + 1, y + 1), y + 1));

				// Same winding as JEditAreas, so the quads face upward.
				indices.Add(index + 1);
				indices.Add(index + 0);
				indices.Add(index + 2);

				indices.Add(index + 1);
				indices.Add(index + 2);
				indices.Add(index + 3);

				index += 4;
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

	/// <summary>
	/// A copy of this cell, not marked as changed.
	/// </summary>
	internal abstract JAreaMapCell Copy();
}
