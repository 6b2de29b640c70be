/// <summary>
/// A terrain point that an action object influences, with value v.
/// </summary>
public class InfluenceCoordinate
{
	public int x;
	public int y;
	public int v;
}
