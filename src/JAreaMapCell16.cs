/// <summary>
/// Area map cell with 16 bits per tile.
/// </summary>
public class JAreaMapCell16 : JAreaMapCell
{
	private ushort[] values = new ushort[CELL_SIZE * CELL_SIZE];

	public JAreaMapCell16(int cx, int cy)
	{
		this.cx = cx;
		this.cy = cy;
	}

	public override int Get(int x, int y)
	{
		return values[x + y * CELL_SIZE];
	}

	public override void Set(int x, int y, int v)
	{
		int offset = x + y * CELL_SIZE;
		// isChanged is set only when the stored value differs, so writing the same value again
		// leaves the cell unchanged.
		if (values[offset] != v)
		{
			values[offset] = (ushort)v;
			isChanged = true;
		}
	}

	internal override JAreaMapCell Copy()
	{
		JAreaMapCell16 copy = new JAreaMapCell16(cx, cy);
		// The copy gets its own array, so later Set calls on either cell do not reach the other.
		values.CopyTo(copy.values, 0);
		return copy;
	}
}
