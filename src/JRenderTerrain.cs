public class JRenderTerrain
{
	/// <summary>
	/// The detail counts of one cell for one detail prototype; map is made on the first non-zero
	/// count.
	/// </summary>
	public class DetailMap
	{
		public bool isEmpty = true;
		public int[,] map;
	}
}
