using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Text;
using System;
using UnityEngine;

/// <summary>
/// A scenario state object. Contains the development of a game, as well as info of performed actions.
/// </summary>
public class JScenarioProgress
{
	#region Variables ========================================================

	/// <summary>
	/// The current budget.
	/// </summary>		
	public long budget;

	/// <summary>
	/// The current year.
	/// </summary>
	public int year;

	/// <summary>
	/// The first name of the player.
	/// </summary>
	public string playerFirstName = "Jan";

	/// <summary>
	/// The family name of the player.
	/// </summary>
	public string playerFamilyName = "de Vries";

	/// <summary>
	/// Set to true if the playerr is a male.
	/// </summary>
	public bool isMale = true;

	/// <summary>
	/// The scenario name.
	/// </summary>
	public string scenarioName = null;

	/// <summary>
	/// The scenario this progress is made for.
	/// </summary>
	public JScenario scenario = null;

	/// <summary>
	/// Whether or not research is allowed (scenario feature).
	/// </summary>
	public bool allowResearch = true;

	/// <summary>
	/// Whether or not measures are allowed (scenario feature).
	/// </summary>
	public bool allowMeasures = true;

	/// <summary>
	/// The action data.
	/// </summary>		
	private Dictionary<EActionGroups, JMeasureMap> actionAreas = new Dictionary<EActionGroups, JMeasureMap>();

	/// <summary>
	/// The inventarisation data.
	/// </summary>		
	private JInventarisationMap inventarisationMap = null;

	/// <summary>
	/// The inventarisation results.
	/// </summary>
	private List<JInventarisationResultMap> inventarisationResultMaps = new List<JInventarisationResultMap>();

	/// <summary>
	/// The research data.
	/// </summary>
	private List<JResearchPoint> researchPoints = new List<JResearchPoint>();

	/// <summary>
	/// Manifest of viewed entries in the ecyclopedia.
	/// </summary>
	public List<string> encyclopediaViewed = new List<string>();

	#endregion Variables =====================================================
	#region Methods ==========================================================

	/// <summary>
	/// The private constructor.
	/// </summary>
	private JScenarioProgress()
	{
	}

	/// <summary>
	/// Constructor.
	/// </summary>
	/// <param name="scenario">Scenario.</param>
	public JScenarioProgress(JScenario scenario)
	{
		// Budget and year start from the scenario's values, and both are overwritten when a
		// savegame is loaded.
		this.budget = scenario.startBudget;
		this.year = scenario.startYear;
		this.scenarioName = scenario.name;
		this.scenario = scenario;
	}

	/// <summary>
	/// Marks an entry as viewed in the encyclopedie.
	/// </summary>
	/// <param name="name">Name.</param>
	public void MarkEncyclopediaEntryViewed(string name)
	{
		// Names are stored in lower case, so "Heath" and "heath" count as one entry and the list
		// holds no duplicates.
		name = name.ToLower();
		if (!encyclopediaViewed.Contains(name))
		{
			encyclopediaViewed.Add(name);
			scenario.RunGameRules(JGameRule.M_AFTER_ENCYCLOPEDIA);
		}
	}

	/// <summary>
	/// Determines whether the encyclopedia entry is viewed.
	/// </summary>
	/// <returns><c>true</c> if this instance is encyclopedia entry viewed the specified name; otherwise, <c>false</c>.</returns>
	/// <param name="name">Name.</param>
	public bool IsEncyclopediaEntryViewed(string name)
	{
		// The name is lowered the same way it is on marking, or a mixed-case query would never
		// match.
		name = name.ToLower();
		return (encyclopediaViewed.Contains(name));
	}

	/// <summary>
	/// Counts the encyclopedia viewed.
	/// </summary>
	/// <returns>The encyclopedia viewed.</returns>
	public int CountEncyclopediaViewer()
	{
		return encyclopediaViewed.Count;
	}

	/// <summary>
	/// Calculates the yearly costs.
	/// </summary>
	/// <returns>The yearly costs.</returns>
	public long CalculateYearlyCosts()
	{
		// The total is the sum of four independent sources: unfailed research measurements,
		// measure-map tiles, changed action objects and inventarisation tiles.
		long costs = 0;

		// Only measurements whose msg is null are charged, so a measurement carrying a message
		// costs nothing.
		foreach (JResearchPoint rp in researchPoints)
			foreach (JResearchPoint.Measurement measurement in rp.measurements)
				if (measurement.msg == null)
					costs += scenario.research[measurement.researchType].costPerTile;
		
		foreach (JMeasureMap map in actionAreas.Values)
			foreach (EActionTypes action in EnumExtensions.GetActionTypesForGroup(map.actionGroup))
			{
				// The low four bits of an action type give its value within its group's map, so an
				// action of 0x23 counts tiles marked 3.
				int area = map.Count((int) action & 0xF);
				
				if (area > 0)
				{
					// A tile count with no matching action info is logged and adds nothing to the
					// total.
					JScenario.ActionInfo ai = scenario.GetActionInfo(action);
					if (ai != null)
						costs += ai.costPerTile * area;
					else
						Debug.LogError("Actiontype " + action + " has no action info tile count = " + area);
				}
			}

		// Each object that was changed and is now disabled costs the action's per-tile cost once.
		// Actions with zero cost or no group are skipped.
		foreach (JScenario.ActionInfo ai in scenario.actions.Values)
		{
			JScenario.ActionGroup group = ai.actionGroup;
			int cost = ai.costPerTile;
			
			if (group != null && cost != 0)
				foreach (JScenario.ActionObject go in group.objects)
					if (go.isChanged && !go.isEnabled)
						costs += cost;
		}
		
		if (inventarisationMap != null)
		{
			// Values 1 to 15 are counted and value 0 is never charged. Value t is priced as
			// research type t + 32, so 1 maps to 33 and 15 maps to 47.
			for (int t = 1; t < 16; ++t)
			{
				int area = inventarisationMap.Count(t);
				
				if (area > 0)
					costs += scenario.research[(EResearchTypes) (t + 32)].costPerTile * area;
			}
		}

		return costs;
	}

	/// <summary>
	/// Gets the research points array.
	/// </summary>
	/// <returns>The research points array.</returns>
	public JResearchPoint[] GetResearchPointsArray()
	{
		// This returns a copy, so changing the array does not add or remove points.
		return researchPoints.ToArray();
	}

	/// <summary>
	/// Adds a research point.
	/// </summary>
	/// <param name="rp">Rp.</param>
	public void AddResearchPoint(JResearchPoint rp)
	{
		researchPoints.Add(rp);
	}

	/// <summary>
	/// Removes a research point.
	/// </summary>
	/// <param name="rp">Rp.</param>
	public void RemoveResearchPoint(JResearchPoint rp)
	{
		researchPoints.Remove(rp);
	}

	/// <summary>
	/// Gets the measure map.
	/// </summary>
	/// <returns>The measure map.</returns>
	/// <param name="actionType">Action type.</param>
	public JMeasureMap GetMeasureMap(EActionTypes actionType)
	{
		// The high nibble of an action type is its group, so 0x23 belongs to group 0x20.
		EActionGroups actionGroup = (EActionGroups) ((int) actionType & 0xF0);
		return GetMeasureMap(actionGroup);
	}

	/// <summary>
	/// Gets the measure map.
	/// </summary>
	/// <returns>The measure map.</returns>
	/// <param name="actionGroup">Action group.</param>
	public JMeasureMap GetMeasureMap(EActionGroups actionGroup)
	{
		// The map for a group is created the first time it is asked for. Asking alone therefore
		// makes HasMeasureMap true and puts the map into the save and the cost.
		if (!actionAreas.ContainsKey(actionGroup))
		{
			JMeasureMap map = new JMeasureMap(scenario, actionGroup);
			actionAreas.Add(map.actionGroup, map);
			return map;
		}
		return actionAreas[actionGroup];
	}

	/// <summary>
	/// Gets the inventarisation map.
	/// </summary>
	/// <returns>The inventarisation map.</returns>
	public JInventarisationMap GetInventarisationMap()
	{
		if (inventarisationMap == null)
		{
			// This map is created lazily like the measure maps, and once it exists
			// HasInventarisationMap returns true.
			inventarisationMap = new JInventarisationMap(scenario);
		}
		return inventarisationMap;
	}

	/// <summary>
	/// Determines whether this instance has the measures applied.
	/// </summary>
	/// <returns><c>true</c> if this instance has measure map the specified actionGroup; otherwise, <c>false</c>.</returns>
	/// <param name="actionGroup">Action group.</param>
	public bool HasMeasureMap(EActionGroups actionGroup)
	{
		return actionAreas.ContainsKey(actionGroup);
	}

	/// <summary>
	/// Determines whether this instance has the inventarisations applied.
	/// </summary>
	/// <returns><c>true</c> if this instance has inventarisation map; otherwise, <c>false</c>.</returns>
	public bool HasInventarisationMap()
	{
		return (inventarisationMap != null);
	}

	/// <summary>
	/// Clears the inventarisation map.
	/// </summary>
	public void ClearInventarisationMap()
	{
		// Setting the map to null drops all planned inventarisation tiles and their yearly cost.
		this.inventarisationMap = null;
	}

	/// <summary>
	/// Adds an inventarisation result map.
	/// </summary>
	/// <param name="resultMap">Result map.</param>
	public void AddInventarisationResultMap(JInventarisationResultMap resultMap)
	{
		inventarisationResultMaps.Add(resultMap);
	}

	/// <summary>
	/// Gets the inventarisation result map array.
	/// </summary>
	/// <returns>The inventarisation result map array.</returns>
	public JInventarisationResultMap[] GetInventarisationResultMapArray()
	{
		return inventarisationResultMaps.ToArray();
	}
	
	/// <summary>
	/// Load the specified path and previewOnly.
	/// </summary>
	/// <param name="path">Path.</param>
	/// <param name="previewOnly">If set to <c>true</c> preview only.</param>
	public static JScenarioProgress Load(string path, bool previewOnly)
	{
		// The path is joined by plain concatenation, so it must end with a directory separator.
		string file = path + "savegame.xml";
		
		// A missing savegame gives null instead of an exception.
		if (!File.Exists(file))
			return null;
		
		JScenarioProgress progress = new JScenarioProgress();
		
		XmlTextReader reader = new XmlTextReader(new StreamReader(file));
		// A null resolver stops the reader from fetching external entities or DTDs named in the
		// file.
		reader.XmlResolver = null;
		
		try
		{
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element && reader.Name.ToLower() == "savegame")
				{
					// Every savegame element is loaded in turn. LoadSaveGame stops at its end tag
					// and Load then goes on reading.
					progress.LoadSaveGame(path, reader, previewOnly);
				}
			}
		}
		finally
		{
			// Close the XmlTextReader.
			reader.Close();
		}

		return progress;
	}
		
	/// <summary>
	/// Save the specified path.
	/// </summary>
	/// <param name="path">Path.</param>
	public void Save(string path)
	{
		if (!Directory.Exists(path))
			Directory.CreateDirectory(path);
		
		// The path must end with a separator here as well, the same as in Load.
		string file = path + "savegame.xml";
		
		XmlTextWriter writer = new XmlTextWriter(file, Encoding.UTF8);

		writer.WriteStartDocument(true);

		writer.WriteStartElement("savegame");
			writer.WriteAttributeString("budget", budget.ToString());
			writer.WriteAttributeString("year", year.ToString());
			writer.WriteAttributeString("scenario", scenarioName);
			writer.WriteAttributeString("allowresearch", (allowResearch ? "true" : "false"));
			writer.WriteAttributeString("allowmeasures", (allowMeasures ? "true" : "false"));
			writer.WriteAttributeString("firstname", playerFirstName);
			writer.WriteAttributeString("familyname", playerFamilyName);
			writer.WriteAttributeString("gender", (isMale ? "m" : "v"));
		
		foreach (JScenario.ActionInfo info in scenario.actions.Values)
		{
			JScenario.ActionGroup group = info.actionGroup;
			
			if (group != null)
			{
				// The index counts every object in the group, not only the written ones, so on
				// load it addresses the same array slot.
				int index = 0;
				foreach (JScenario.ActionObject go in group.objects)
				{
					if (go.isEnabled || go.isChanged)
					{
						writer.WriteStartElement("actionobject");
						writer.WriteAttributeString("type", group.action.ToString().ToLower());
						writer.WriteAttributeString("index", index.ToString());
						writer.WriteAttributeString("enabled", (go.isEnabled ? "true" : "false"));
						writer.WriteAttributeString("changed", (go.isChanged ? "true" : "false"));
						writer.WriteEndElement();
					}
					index++;
				}
			}
		}
		
		foreach (JMeasureMap actionArea in actionAreas.Values)
			actionArea.SaveToXml(writer);
		
		if (inventarisationMap != null)
			inventarisationMap.SaveToXml(writer);
		
		foreach (JInventarisationResultMap resultMap in inventarisationResultMaps)
			resultMap.SaveToXml(writer);
		
		foreach (JResearchPoint point in researchPoints)
			point.SaveToXml(writer);
		
		// This writes enabled indices as a list a second time. On load it is read before the
		// actionobject elements, which then set both flags.
		foreach (JScenario.ActionInfo info in scenario.actions.Values)
		{
			if (info.actionGroup != null)
			{
				JScenario.ActionGroup group = info.actionGroup;
				List<int> enabled = new List<int>();
				
				for (int i = 0; i < group.objects.Length; ++i)
				{
					JScenario.ActionObject obj = group.objects[i];
					
					if (obj.isEnabled)
						enabled.Add(i);
				}
				
				if (enabled.Count > 0)
				{
					writer.WriteStartElement("actiongroup");
					writer.WriteAttributeString("action", info.action.ToString());
					writer.WriteAttributeString("enabled", JStringUtils.IAToString(enabled.ToArray()));
					writer.WriteEndElement();
				}
			}
		}
		
		// Nests are written under the species index, and on load that index is used directly into
		// animalSpecies.
		foreach (JAnimalSpecies species in scenario.animalSpecies)
		{
			foreach (JAnimalSpecies.Nest nest in species.nests)
			{
				writer.WriteStartElement("nest");
				writer.WriteAttributeString("id", species.index.ToString());
				writer.WriteAttributeString("x", nest.position.x.ToString());
				writer.WriteAttributeString("y", nest.position.y.ToString());
				writer.WriteAttributeString("f", nest.females.ToString());
				writer.WriteAttributeString("m", nest.males.ToString());
				writer.WriteEndElement();
			}
		}
		
		foreach (string encName in encyclopediaViewed)
		{
			writer.WriteStartElement("viewedentry");
			writer.WriteAttributeString("name", encName);
			writer.WriteEndElement();
		}
		
		scenario.oldContext.Save(writer);
		scenario.context.SaveVars(writer);
		
		// The rule index counts all rules, so it stays valid only while the scenario's rule order
		// is unchanged.
		int drindex = 0;
		foreach (JGameRule gr in scenario.gameRules)
		{
			if (gr.disabled)
			{
				writer.WriteStartElement("disablerule");
				writer.WriteAttributeString("index", drindex.ToString());
				writer.WriteEndElement();
			}
			drindex++;
		}
		
		writer.WriteEndElement();
		
		writer.WriteEndDocument();
		
		writer.Close();
	}
	
	/// <summary>
	/// Loads the animal species nest.
	/// </summary>
	/// <param name="reader">Reader.</param>
	private void LoadAnimalSpeciesNest(XmlTextReader reader)
	{
		JAnimalSpecies.Nest nest = new JAnimalSpecies.Nest();
		int spe = int.Parse(reader.GetAttribute("id"));
		int x = int.Parse(reader.GetAttribute("x"));
		int y = int.Parse(reader.GetAttribute("y"));
		Coordinate c = new Coordinate(x, y);
		nest.position = c;
		nest.females = int.Parse(reader.GetAttribute("f"));
		nest.males = int.Parse(reader.GetAttribute("m"));
		
		JIOUtils.ReadUntilEndElement(reader, "nest");
		
		// The nest array is rebuilt with each nest added, so a species with k nests loaded costs
		// O(k²) copies.
		List<JAnimalSpecies.Nest> nests = new List<JAnimalSpecies.Nest>(scenario.animalSpecies[spe].nests);
		nests.Add(nest);
		scenario.animalSpecies[spe].nests = nests.ToArray();
	}

	/// <summary>
	/// Loads the save game.
	/// </summary>
	/// <param name="path">Path.</param>
	/// <param name="reader">Reader.</param>
	/// <param name="previewOnly">If set to <c>true</c> preview only.</param>
	private void LoadSaveGame(string path, XmlTextReader reader, bool previewOnly)
	{
		// This is read before any attribute access, because a self-closing savegame has no
		// children or end tag to read.
		bool empty = reader.IsEmptyElement;
		
		// Budget and year must both be present, otherwise the parse throws.
		budget = long.Parse(reader.GetAttribute("budget"));
		year = int.Parse(reader.GetAttribute("year"));
		scenarioName = reader.GetAttribute("scenario");
		playerFirstName = reader.GetAttribute("firstname");
		playerFamilyName = reader.GetAttribute("familyname");
		// Any gender value that starts with "m" counts as male. This throws when the attribute is
		// missing.
		isMale = reader.GetAttribute("gender").ToLower().StartsWith("m");

		// These flags are switched off only by the exact text "false". A missing or other value
		// leaves them true.
		if (reader.GetAttribute("allowresearch") == "false")
			allowResearch = false;
		if (reader.GetAttribute("allowmeasures") == "false")
			allowMeasures = false;

		if (!previewOnly)
			actionAreas = new Dictionary<EActionGroups, JMeasureMap>();
		
		// The scenario is loaded again by name from the save path, replacing any scenario set
		// before.
		scenario = JScenario.Load(scenarioName, path, true, previewOnly);
		scenario.progress = this;

		//clear actions
		foreach (JScenario.ActionInfo info in scenario.actions.Values)
			if (info.actionGroup != null)
				foreach (JScenario.ActionObject go in info.actionGroup.objects)
					go.isEnabled = false;
		
		// Nests are emptied only on a full load, because the nest elements that rebuild them are
		// skipped in preview.
		if (!previewOnly)
			foreach (JAnimalSpecies species in scenario.animalSpecies)
				species.nests = new JAnimalSpecies.Nest[0];
		
		// In preview nothing after the header is applied, but reading still goes on to the end
		// tag.
		if (empty)
			return;
		
		while (reader.Read())
		{
			if (reader.NodeType == XmlNodeType.Element && reader.Name.ToLower() == "actiongroup" && !previewOnly)
			{
				EActionTypes action = EnumExtensions.GetActionType(reader.GetAttribute("action"));
				int[] enabled = JStringUtils.StringToIA(reader.GetAttribute("enabled"));
				JScenario.ActionGroup group = scenario.actions[action].actionGroup;
				
				foreach (int id in enabled)
					group.objects[id].isEnabled = true;

				JIOUtils.ReadUntilEndElement(reader, "actiongroup");
			}
			if (reader.NodeType == XmlNodeType.Element && reader.Name.ToLower() == "measure" && !previewOnly)
			{
				JMeasureMap area = JMeasureMap.LoadFromXml(scenario, reader);
				// Add throws if two measure elements share an action group.
				actionAreas.Add(area.actionGroup, area);
			}
			else if (reader.NodeType == XmlNodeType.Element && reader.Name.ToLower() == "inventarisation" && !previewOnly)
			{
				inventarisationMap = JInventarisationMap.LoadFromXml(scenario, reader);
			}
			else if (reader.NodeType == XmlNodeType.Element && reader.Name.ToLower() == "inventarisationresult" && !previewOnly)
			{
				JInventarisationResultMap resultMap = JInventarisationResultMap.LoadFromXml(scenario, reader);
				inventarisationResultMaps.Add(resultMap);
			}
			else if (reader.NodeType == XmlNodeType.Element && reader.Name.ToLower() == "researchpoint" && !previewOnly)
			{
				JResearchPoint rp = JResearchPoint.LoadFromXml(reader);
				researchPoints.Add(rp);
			}
			else if (reader.NodeType == XmlNodeType.Element && reader.Name.ToLower() == "context" && !previewOnly)
			{
				scenario.oldContext.Load(reader);
			}
			else if (reader.NodeType == XmlNodeType.Element && reader.Name.ToLower() == "variable" && !previewOnly)
			{
				scenario.context.LoadVar(reader);
			}
			else if (reader.NodeType == XmlNodeType.Element && reader.Name.ToLower() == "nest" && !previewOnly)
			{
				LoadAnimalSpeciesNest(reader);
			}
			else if (reader.NodeType == XmlNodeType.Element && reader.Name.ToLower() == "viewedentry" && !previewOnly)
			{
				// Names are lowered as they load, to match MarkEncyclopediaEntryViewed. Duplicates
				// in the file are not removed.
				encyclopediaViewed.Add(reader.GetAttribute("name").ToLower());
				JIOUtils.ReadUntilEndElement(reader, "viewedentry");
			}
			else if (reader.NodeType == XmlNodeType.Element && reader.Name.ToLower() == "disablerule" && !previewOnly)
			{
				scenario.gameRules[int.Parse(reader.GetAttribute("index"))].Disable();
				JIOUtils.ReadUntilEndElement(reader, "disablerule");
			}
			else if (reader.NodeType == XmlNodeType.Element && reader.Name.ToLower() == "actionobject" && !previewOnly)
			{
				EActionTypes action = EnumExtensions.GetActionType(reader.GetAttribute("type"));
				int index = int.Parse(reader.GetAttribute("index"));
				bool changed = (reader.GetAttribute("changed").ToLower() == "true");
				bool enabled = (reader.GetAttribute("enabled").ToLower() == "true");
				
				JScenario.ActionInfo info = scenario.actions[action];
				JScenario.ActionGroup group = info.actionGroup;
				
				// This runs after the earlier clear, so objects not listed stay disabled. An index
				// outside the group's array throws.
				group.objects[index].isEnabled = enabled;
				group.objects[index].isChanged = changed;

				JIOUtils.ReadUntilEndElement(reader, "actionobject");
			}
			else if (reader.NodeType == XmlNodeType.EndElement && reader.Name.ToLower() == "savegame")
			{
				// Stopping at the savegame end tag returns control to Load's loop.
				break;
			}
		}
	}

	#endregion Methods =======================================================
}
