/// <summary>
/// An animal species of the scenario with its nests.
/// </summary>
public class JAnimalSpecies
{
	/// <summary>
	/// The species index, its place in the scenario's animalSpecies and its layer in the terrain.
	/// </summary>
	public int index;

	public Nest[] nests;

	public class Nest
	{
		/// <summary>
		/// The position in tiles.
		/// </summary>
		public Coordinate position;
		public int females;
		public int males;
	}
}
