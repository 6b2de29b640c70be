using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

public class JScenario
{
	public string name;
	public string scenarioPath;
	public string saveGamePath;
	public JTerrainData data;
	public JScenarioProgress progress;
	public bool IsGameMode { get; }
	public int startYear;
	public long startBudget;
	public bool normalSuccessionActive;
	public JSpecies[] species;
	public JAnimalSpecies[] animalSpecies;
	public JXSuccession[] successions;
	public Dictionary<EParamTypes, CombinedData> combinedData;
	public Dictionary<EActionTypes, ActionInfo> actions;
	public Dictionary<EResearchTypes, ResearchInfo> research;
	public EcoContext context;
	public JVarContext oldContext;
	public List<JGameRule> gameRules;
	public ActionInfo GetActionInfo(EActionTypes action) { throw new NotImplementedException(); }
	public static JScenario Load(string name, string path, bool isGameMode, bool previewOnly) { throw new NotImplementedException(); }

	public class CombinedData
	{
		public float offset;
		public EParamTypes[] parameters;
		public float[] multipliers;
	}

	public class ActionInfo
	{
		public EActionTypes action;
		public string name;
		public int costPerTile;
		public ActionGroup actionGroup;
	}

	public class ActionGroup
	{
		public EActionTypes action;
		public ActionObject[] objects;
	}

	public class ActionObject
	{
		public bool isEnabled;
		public bool isChanged;
		public InfluenceCoordinate[] influence;
	}

	public class ResearchInfo
	{
		public int costPerTile;
	}
}
