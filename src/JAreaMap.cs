using System.Xml;

/// <summary>
/// A map of one area cell per terrain cell, indexed [cy, cx].
/// </summary>
public abstract class JAreaMap
{
	protected JAreaMapCell[,] maps;

	protected JAreaMapCell[,] CloneMap()
	{
		JAreaMapCell[,] copy = new JAreaMapCell[maps.GetLength(0), maps.GetLength(1)];
		for (int y = 0; y < maps.GetLength(0); y++)
			for (int x = 0; x < maps.GetLength(1); x++)
				copy[y, x] = maps[y, x].Copy();
		return copy;
	}

	public abstract JAreaMap Clone();

	public abstract void SaveToXml(XmlTextWriter writer);

	/// <summary>
	/// Copies the cells into a map of the same size; with onlyCopyChangedCells only the cells
	/// changed since they were made, loaded or copied.
	/// </summary>
	public virtual void CopyInto(JAreaMap targetMap, bool onlyCopyChangedCells)
	{
		for (int y = 0; y < maps.GetLength(0); y++)
			for (int x = 0; x < maps.GetLength(1); x++)
				if (!onlyCopyChangedCells || maps[y, x].isChanged)
					targetMap.maps[y, x] = maps[y, x].Copy();
	}

	public JAreaMapCell GetCell(int cx, int cy)
	{
		return maps[cy, cx];
	}

	/// <summary>
	/// Counts the tiles holding value over all cells.
	/// </summary>
	public int Count(int value)
	{
		int count = 0;
		foreach (JAreaMapCell cell in maps)
			count += cell.GetCount(value);
		return count;
	}
}
