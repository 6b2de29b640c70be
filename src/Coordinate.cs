/// <summary>
/// A point of the terrain grid.
/// </summary>
public struct Coordinate
{
	public int x;
	public int y;

	public Coordinate(int x, int y)
	{
		this.x = x;
		this.y = y;
	}
}
