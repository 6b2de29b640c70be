using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using UnityEngine;

/// <summary>
/// A scenario: its settings from scenario.xml, its successions and its terrain.
/// </summary>
public class JScenario
{
	/// <summary>
	/// The name of the scenario's folder.
	/// </summary>
	public string name;

	/// <summary>
	/// The scenario's folder, ending with a separator.
	/// </summary>
	public string scenarioPath;

	/// <summary>
	/// The savegame's folder, ending with a separator; null for a new game.
	/// </summary>
	public string saveGamePath;

	public JTerrainData data;
	public JScenarioProgress progress;

	/// <summary>
	/// True when the scenario is played, false when it is edited.
	/// </summary>
	public bool IsGameMode { get; }

	public int startYear;
	public long startBudget;
	public bool normalSuccessionActive;
	public JSpecies[] species;
	public JAnimalSpecies[] animalSpecies;
	public JXSuccession[] successions;
	public Dictionary<EParamTypes, CombinedData> combinedData = new Dictionary<EParamTypes, CombinedData>();
	public Dictionary<EActionTypes, ActionInfo> actions = new Dictionary<EActionTypes, ActionInfo>();
	public Dictionary<EResearchTypes, ResearchInfo> research = new Dictionary<EResearchTypes, ResearchInfo>();
	public EcoContext context;
	public JVarContext oldContext;
	public List<JGameRule> gameRules = new List<JGameRule>();

	private JScenario(bool isGameMode)
	{
		IsGameMode = isGameMode;
	}

	/// <summary>
	/// Returns null when the scenario has no entry for the action.
	/// </summary>
	public ActionInfo GetActionInfo(EActionTypes action)
	{
		ActionInfo info;
		actions.TryGetValue(action, out info);
		return info;
	}

	/// <summary>
	/// Runs each game rule that is not disabled and whose mask has a bit of mask, in order.
	/// </summary>
	public void RunGameRules(int mask)
	{
		foreach (JGameRule rule in gameRules)
		{
			if (!rule.disabled && (rule.ruleMask & mask) != 0)
				rule.Execute(context);
		}
	}

	/// <summary>
	/// Loads the scenario name from the scenarios folder; path is the savegame's folder, or null
	/// for a new game. With previewOnly the successions and the terrain are not loaded.
	/// </summary>
	public static JScenario Load(string name, string path, bool isGameMode, bool previewOnly)
	{
		JScenario scenario = new JScenario(isGameMode);
		scenario.name = name;
		scenario.scenarioPath = JConfig.scenariosPath + name + Path.DirectorySeparatorChar;
		scenario.saveGamePath = path;

		scenario.LoadXml(scenario.scenarioPath + "scenario.xml");

		scenario.oldContext = new JVarContext(scenario);
		scenario.context = new EcoContext(scenario);
		foreach (JGameRule rule in scenario.gameRules)
		{
			string error = rule.CompileScript(scenario.context);
			if (error != null)
				Debug.LogError(rule.ruleName + ": " + error);
		}

		if (!previewOnly)
		{
			scenario.successions = JVegetationFile.Load(scenario);
			scenario.data = JTerrainData.Load(scenario);
		}
		return scenario;
	}

	/// <summary>
	/// Reads scenario.xml. Every research type gets an entry, with cost 0 unless the file gives
	/// one.
	/// </summary>
	private void LoadXml(string file)
	{
		foreach (EResearchTypes type in Enum.GetValues(typeof(EResearchTypes)))
			research[type] = new ResearchInfo();

		List<JSpecies> speciesList = new List<JSpecies>();
		List<JAnimalSpecies> animalList = new List<JAnimalSpecies>();

		XmlTextReader reader = new XmlTextReader(new StreamReader(file));
		reader.XmlResolver = null;
		try
		{
			while (reader.Read())
			{
				if (reader.NodeType != XmlNodeType.Element)
					continue;

				switch (reader.Name.ToLower())
				{
				case "scenario":
					startYear = int.Parse(reader.GetAttribute("startyear"));
					startBudget = long.Parse(reader.GetAttribute("startbudget"));
					// Normal succession runs unless switched off with "false".
					normalSuccessionActive = reader.GetAttribute("normalsuccession") != "false";
					break;
				case "action":
					ActionInfo info = LoadAction(reader);
					actions.Add(info.action, info);
					break;
				case "research":
					EResearchTypes type = EnumExtensions.GetResearchType(reader.GetAttribute("type"));
					research[type].costPerTile = int.Parse(reader.GetAttribute("cost"));
					break;
				case "species":
					JSpecies s = LoadSpecies(reader);
					s.index = speciesList.Count;
					speciesList.Add(s);
					break;
				case "animalspecies":
					JAnimalSpecies a = LoadAnimalSpecies(reader);
					a.index = animalList.Count;
					animalList.Add(a);
					break;
				case "combined":
					EParamTypes param = EnumExtensions.GetParamType(reader.GetAttribute("type"));
					combinedData[param] = LoadCombined(reader);
					break;
				case JGameRule.XML_ELEMENT:
					gameRules.Add(JGameRule.Load(reader));
					break;
				}
			}
		}
		finally
		{
			reader.Close();
		}

		species = speciesList.ToArray();
		animalSpecies = animalList.ToArray();
	}

	/// <summary>
	/// An action element; its object elements, if any, make its action group.
	/// </summary>
	private static ActionInfo LoadAction(XmlTextReader reader)
	{
		ActionInfo info = new ActionInfo();
		info.action = EnumExtensions.GetActionType(reader.GetAttribute("type"));
		info.name = reader.GetAttribute("name");
		info.costPerTile = int.Parse(reader.GetAttribute("cost"));

		List<ActionObject> objects = new List<ActionObject>();
		if (!reader.IsEmptyElement)
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element && reader.Name.ToLower() == "object")
					objects.Add(LoadActionObject(reader));
				else if (reader.NodeType == XmlNodeType.EndElement && reader.Name.ToLower() == "action")
					break;
			}

		if (objects.Count > 0)
		{
			info.actionGroup = new ActionGroup();
			info.actionGroup.action = info.action;
			info.actionGroup.objects = objects.ToArray();
		}
		return info;
	}

	private static ActionObject LoadActionObject(XmlTextReader reader)
	{
		List<InfluenceCoordinate> influence = new List<InfluenceCoordinate>();
		if (!reader.IsEmptyElement)
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element && reader.Name.ToLower() == "influence")
				{
					InfluenceCoordinate c = new InfluenceCoordinate();
					c.x = int.Parse(reader.GetAttribute("x"));
					c.y = int.Parse(reader.GetAttribute("y"));
					c.v = int.Parse(reader.GetAttribute("v"));
					influence.Add(c);
				}
				else if (reader.NodeType == XmlNodeType.EndElement && reader.Name.ToLower() == "object")
					break;
			}

		ActionObject obj = new ActionObject();
		obj.influence = influence.ToArray();
		return obj;
	}

	/// <summary>
	/// A species element with its rules; attributes left out keep JSpecies' defaults.
	/// </summary>
	private static JSpecies LoadSpecies(XmlTextReader reader)
	{
		JSpecies s = new JSpecies();
		s.name = reader.GetAttribute("name");
		if (reader.GetAttribute("spawnmultiplier") != null)
			s.spawnMultiplier = int.Parse(reader.GetAttribute("spawnmultiplier"));
		if (reader.GetAttribute("spawnradius") != null)
			s.spawnRadius = int.Parse(reader.GetAttribute("spawnradius"));
		if (reader.GetAttribute("spawncount") != null)
			s.spawnCount = int.Parse(reader.GetAttribute("spawncount"));

		List<JSpecies.Rule> rules = new List<JSpecies.Rule>();
		if (!reader.IsEmptyElement)
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element && reader.Name.ToLower() == "rule")
					rules.Add(LoadRule(reader));
				else if (reader.NodeType == XmlNodeType.EndElement && reader.Name.ToLower() == "species")
					break;
			}
		s.rules = rules.ToArray();
		return s;
	}

	/// <summary>
	/// A rule element with its condition and vegetation elements. A condition's min and max are
	/// fractions of 255; a vegetation index of -1 accepts any.
	/// </summary>
	private static JSpecies.Rule LoadRule(XmlTextReader reader)
	{
		JSpecies.Rule rule = new JSpecies.Rule();
		if (reader.GetAttribute("chance") != null)
			rule.chance = ParseFloat(reader.GetAttribute("chance"));
		if (reader.GetAttribute("delta") != null)
			rule.delta = int.Parse(reader.GetAttribute("delta"));
		if (reader.GetAttribute("canspawn") != null)
			rule.canSpawn = reader.GetAttribute("canspawn") == "true";

		List<JSpecies.Parameter> conditions = new List<JSpecies.Parameter>();
		List<JSpecies.Vegetation> vegetations = new List<JSpecies.Vegetation>();
		if (!reader.IsEmptyElement)
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element && reader.Name.ToLower() == "condition")
				{
					JSpecies.Parameter condition = new JSpecies.Parameter();
					condition.type = EnumExtensions.GetParamType(reader.GetAttribute("parameter"));
					if (reader.GetAttribute("min") != null)
						condition.min = ParseFloat(reader.GetAttribute("min"));
					if (reader.GetAttribute("max") != null)
						condition.max = ParseFloat(reader.GetAttribute("max"));
					conditions.Add(condition);
				}
				else if (reader.NodeType == XmlNodeType.Element && reader.Name.ToLower() == "vegetation")
				{
					int si = int.Parse(reader.GetAttribute("succession"));
					int vi = reader.GetAttribute("vegetation") != null ? int.Parse(reader.GetAttribute("vegetation")) : -1;
					vegetations.Add(new JSpecies.Vegetation(si, vi));
				}
				else if (reader.NodeType == XmlNodeType.EndElement && reader.Name.ToLower() == "rule")
					break;
			}
		rule.conditions = conditions.ToArray();
		rule.vegetations = vegetations.ToArray();
		return rule;
	}

	/// <summary>
	/// An animalspecies element with its starting nests.
	/// </summary>
	private static JAnimalSpecies LoadAnimalSpecies(XmlTextReader reader)
	{
		List<JAnimalSpecies.Nest> nests = new List<JAnimalSpecies.Nest>();
		if (!reader.IsEmptyElement)
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element && reader.Name.ToLower() == "nest")
				{
					JAnimalSpecies.Nest nest = new JAnimalSpecies.Nest();
					nest.position = new Coordinate(int.Parse(reader.GetAttribute("x")), int.Parse(reader.GetAttribute("y")));
					nest.females = int.Parse(reader.GetAttribute("f"));
					nest.males = int.Parse(reader.GetAttribute("m"));
					nests.Add(nest);
				}
				else if (reader.NodeType == XmlNodeType.EndElement && reader.Name.ToLower() == "animalspecies")
					break;
			}

		JAnimalSpecies a = new JAnimalSpecies();
		a.nests = nests.ToArray();
		return a;
	}

	/// <summary>
	/// A combined element: its offset and one parameter element per parameter with its multiplier.
	/// </summary>
	private static CombinedData LoadCombined(XmlTextReader reader)
	{
		CombinedData cd = new CombinedData();
		cd.offset = ParseFloat(reader.GetAttribute("offset"));

		List<EParamTypes> parameters = new List<EParamTypes>();
		List<float> multipliers = new List<float>();
		if (!reader.IsEmptyElement)
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element && reader.Name.ToLower() == "parameter")
				{
					parameters.Add(EnumExtensions.GetParamType(reader.GetAttribute("type")));
					multipliers.Add(ParseFloat(reader.GetAttribute("multiplier")));
				}
				else if (reader.NodeType == XmlNodeType.EndElement && reader.Name.ToLower() == "combined")
					break;
			}
		cd.parameters = parameters.ToArray();
		cd.multipliers = multipliers.ToArray();
		return cd;
	}

	/// <summary>
	/// Numbers in scenario.xml use a decimal point whatever the system's culture.
	/// </summary>
	private static float ParseFloat(string s)
	{
		return float.Parse(s, CultureInfo.InvariantCulture);
	}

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

		/// <summary>
		/// The action's objects; null when it has none.
		/// </summary>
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
