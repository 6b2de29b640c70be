/// <summary>
/// Defines the type and climatologic parameter conditions for a single species.
/// </summary>
public class JSpecies
{
	#region Variables ========================================================

	/// <summary>
	/// The species name.
	/// </summary>
	public string name;

	/// <summary>
	/// The species index.
	/// </summary>
	public int index;

	/// <summary>
	/// The evaluation rules.
	/// </summary>
	public Rule[] rules;

	/// <summary>
	/// The spawn multiplier.
	/// </summary>
	public int spawnMultiplier = 0;

	/// <summary>
	/// The radius to spawn animals.
	/// </summary>
	public int spawnRadius = 5;

	/// <summary>
	/// The amount to spawn.
	/// </summary>
	public int spawnCount = 10;

	#endregion Variables =====================================================

	/// <summary>
	/// Parameter.
	/// </summary>
	public class Parameter
	{
		/// <summary>
		/// The type.
		/// </summary>
		public EParamTypes type;

		/// <summary>
		/// The minimum value.
		/// </summary>		
		public float min;

		/// <summary>
		/// The maximal value.
		/// </summary>		
		public float max = 1;
	}

	/// <summary>
	/// The Vegetation information.
	/// </summary>
	public class Vegetation
	{
		/// <summary>
		/// The index of succession.
		/// </summary>
		public int successionIndex;

		/// <summary>
		/// The index of the vegetation.
		/// </summary>
		public int vegetationIndex;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="si">Si.</param>
		/// <param name="vi">Vi.</param>
		public Vegetation(int si, int vi)
		{
			successionIndex = si;
			vegetationIndex = vi;
		}

		/// <summary>
		/// Determines whether this instance is compatible  the specified veg.
		/// </summary>
		/// <returns><c>true</c> if this instance is compatible the specified veg; otherwise, <c>false</c>.</returns>
		/// <param name="veg">Veg.</param>
		public bool isCompatible(JXVegetation veg)
		{
			// A negative succession index accepts any vegetation.
			if (successionIndex < 0)
			{
				return true;
			}

			// When the succession matches, a negative vegetation index accepts every vegetation in
			// that succession. Otherwise the exact vegetation index must match.
			if (successionIndex == veg.succession.index)
			{
				if (vegetationIndex < 0 || vegetationIndex == veg.index)
				{
					return true;
				}
			}

			return false;
		}
	}

	/// <summary>
	/// A possible path for a species.
	/// </summary>
	public class Rule
	{
		/// <summary>
		/// The conditions.
		/// </summary>
		public Parameter[] conditions;

		/// <summary>
		/// The vegetations.
		/// </summary>
		public Vegetation[] vegetations;
		
		/// <summary>
		/// The chance for the rule.
		/// </summary>
		public float chance = 1;

		/// <summary>
		/// The amount of parameter delta to convert.
		/// </summary>
		public int delta = 1;

		/// <summary>
		/// The value indicating if animals can spawn.
		/// </summary>
		public bool canSpawn = true;

		/// <summary>
		/// Initializes a new instance of the <see cref="JSpecies.Rule"/> class.
		/// </summary>
		public Rule()
		{
			// Empty arrays rather than null let callers loop over a new rule without null checks.
			conditions = new Parameter[0];
			vegetations = new Vegetation[0];
		}
	}
}
