using System;
using System.IO;
using UnityEngine;
using Xunit;

// The tests share the engine stand-in's one scene and the game's statics, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// What the tests share: the shipped sample scenario, scratch folders and scene objects built as a
/// scene load builds them.
/// </summary>
static class TestScene
{
	public static readonly string root = FindRoot();

	static string FindRoot()
	{
		string dir = AppContext.BaseDirectory;
		while (!Directory.Exists(Path.Combine(dir, "scenarios")))
			dir = Path.GetDirectoryName(dir);
		return dir;
	}

	/// <summary>
	/// Loads the sample scenario in game mode with a new progress, as JGameControl starts a new
	/// game, or in editor mode.
	/// </summary>
	public static JScenario LoadSample(bool gameMode)
	{
		JConfig.scenariosPath = Path.Combine(root, "scenarios") + Path.DirectorySeparatorChar;
		JScenario scenario = JScenario.Load("Sample", null, gameMode, false);
		if (gameMode)
			scenario.progress = new JScenarioProgress(scenario);
		JGameControl.scenario = scenario;
		return scenario;
	}

	/// <summary>
	/// A new empty folder, its path ending with a separator.
	/// </summary>
	public static string TempFolder()
	{
		string dir = Path.Combine(Path.GetTempPath(), "jtest-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
		Directory.CreateDirectory(dir);
		return dir;
	}

	/// <summary>
	/// Adds a component on a new GameObject that is built inactive, filled in and then activated.
	/// </summary>
	public static T Add<T>(Action<T> init = null) where T : Component
	{
		GameObject go = new GameObject(typeof(T).Name);
		go.SetActive(false);
		T component = go.AddComponent<T>();
		if (init != null)
			init(component);
		go.SetActive(true);
		return component;
	}

	/// <summary>
	/// Ends the year as the end-of-year button does: starts the succession and runs frames until it
	/// is done.
	/// </summary>
	public static void RunYear(JScenario scenario)
	{
		Assert.True(JDoSuccession.StartSuccession(scenario));
		while (JDoSuccession.IsDoingSuccession)
			PlayerLoop.RunFrame();
	}
}
