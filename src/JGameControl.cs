using System.IO;
using UnityEngine;

/// <summary>
/// Starts the game: loads the savegame when one is named, otherwise a new game of the scenario.
/// </summary>
public class JGameControl : MonoBehaviour
{
	/// <summary>
	/// The scenario being played.
	/// </summary>
	public static JScenario scenario;

	/// <summary>
	/// The name of the scenario's folder in the scenarios folder.
	/// </summary>
	public string scenarioName;

	/// <summary>
	/// The folder of a savegame to load; empty for a new game.
	/// </summary>
	public string saveGamePath;

	void Start()
	{
		JScenarioProgress progress = null;
		if (!string.IsNullOrEmpty(saveGamePath))
		{
			string path = saveGamePath;
			if (!path.EndsWith(Path.DirectorySeparatorChar.ToString()))
				path += Path.DirectorySeparatorChar;
			progress = JScenarioProgress.Load(path, false);
		}

		if (progress != null)
		{
			scenario = progress.scenario;
		}
		else
		{
			scenario = JScenario.Load(scenarioName, null, true, false);
			scenario.progress = new JScenarioProgress(scenario);
		}
		scenario.RunGameRules(JGameRule.M_AFTER_LOAD);
	}
}
