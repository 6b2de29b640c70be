using System.Collections.Generic;

/// <summary>
/// Spreads an animal species from its nests over the terrain and writes where it occurs into the
/// species' layer of the terrain.
/// </summary>
public class JDistanceMap
{
	/// <summary>
	/// The value at a nest; it drops with each step away from the nest.
	/// </summary>
	private const int MAX_VALUE = 15;

	/// <summary>
	/// Steps a nest reaches for each of its animals, so a nest of 2 females and 1 male reaches 12
	/// steps.
	/// </summary>
	private const int REACH_PER_ANIMAL = 4;

	/// <summary>
	/// The four neighbours of a tile.
	/// </summary>
	private static readonly int[] DX = {1, -1, 0, 0};
	private static readonly int[] DY = {0, 0, 1, -1};

	private readonly JScenario scenario;
	private readonly JAnimalSpecies species;

	public JDistanceMap(JScenario scenario, JAnimalSpecies species)
	{
		this.scenario = scenario;
		this.species = species;
	}

	/// <summary>
	/// Every tile gets the highest value of the nests reaching it; tiles no nest reaches are
	/// cleared.
	/// </summary>
	public void CalcOccurance()
	{
		JTerrainData data = scenario.data;
		byte[] values = new byte[data.width * data.height];

		foreach (JAnimalSpecies.Nest nest in species.nests)
			AddNest(data, values, nest);

		for (int y = 0; y < data.height; y++)
		{
			for (int x = 0; x < data.width; x++)
			{
				int v = values[x + y * data.width];
				// Only differing tiles are written, so unchanged cells are not marked changed.
				if (data.GetAnimalSpecies(x, y, species.index) != v)
					data.SetAnimalSpecies(x, y, species.index, v);
			}
		}
	}

	/// <summary>
	/// Counts the steps from the nest, four neighbours a step and never into open water, up to the
	/// nest's reach. Step 0 gives MAX_VALUE and the last step still gives at least 1.
	/// </summary>
	private void AddNest(JTerrainData data, byte[] values, JAnimalSpecies.Nest nest)
	{
		int reach = REACH_PER_ANIMAL * (nest.females + nest.males);
		// The steps are kept in a square around the nest, reach tiles to each side.
		int size = 2 * reach + 1;
		int x0 = nest.position.x - reach;
		int y0 = nest.position.y - reach;
		int[] steps = new int[size * size];
		for (int i = 0; i < steps.Length; i++)
			steps[i] = -1;

		Queue<int> queue = new Queue<int>();
		steps[reach + reach * size] = 0;
		queue.Enqueue(reach + reach * size);

		while (queue.Count > 0)
		{
			int b = queue.Dequeue();
			int step = steps[b];
			int x = x0 + b % size;
			int y = y0 + b / size;

			int v = MAX_VALUE - step * MAX_VALUE / (reach + 1);
			if (v > values[x + y * data.width])
				values[x + y * data.width] = (byte)v;

			if (step == reach)
				continue;

			for (int n = 0; n < 4; n++)
			{
				int nx = x + DX[n];
				int ny = y + DY[n];
				if (nx < 0 || ny < 0 || nx >= data.width || ny >= data.height)
					continue;
				int nb = (nx - x0) + (ny - y0) * size;
				if (steps[nb] >= 0 || IsOpenWater(data, nx, ny))
					continue;
				steps[nb] = step + 1;
				queue.Enqueue(nb);
			}
		}
	}

	/// <summary>
	/// Open water: the water stands above the ground.
	/// </summary>
	private static bool IsOpenWater(JTerrainData data, int x, int y)
	{
		return data.GetWaterHeight(x, y) > data.GetHeight(x, y);
	}
}
