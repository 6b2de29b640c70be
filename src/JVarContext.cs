/*
 * Keeps named integer variables for a scenario, alongside a static table of read-only constants
 * built from enum names. GetValue checks the constants first, so a variable with a constant's name
 * can be stored and saved but always reads as the constant. Load and Save move the variables
 * through a context element made of variable elements.
 */
using System;
using System.Collections.Generic;
using System.Xml;

public class JVarContext
{
	public JVarContext(JScenario s)
	{
		this.scenario = s;
		// The constant table is static and built by the first instance; later instances reuse it.
		if (JVarContext.consts == null)
		{
			this.SetupConsts();
		}
		this.SetValue("LASTMEASURE", (long)EActionTypes.UNDEFINED);
		this.SetValue("LASTRESEARCH", (long)EResearchTypes.UNDEFINED);
		this.SetValue("VIEWEDENCYCLOPEDIA", 0L);
	}

	public bool HasVar(string name)
	{
		return this.vars.ContainsKey(name) || JVarContext.consts.ContainsKey(name);
	}

	public void SetValue(string name, long v)
	{
		if (this.vars.ContainsKey(name))
		{
			this.vars[name] = v;
		}
		else
		{
			this.vars.Add(name, v);
		}
	}

	/// <summary>
	/// Unknown names read as 0, the same value as false.
	/// </summary>
	public long GetValue(string name)
	{
		if (JVarContext.consts.ContainsKey(name))
		{
			return JVarContext.consts[name];
		}
		if (this.vars.ContainsKey(name))
		{
			return this.vars[name];
		}
		return 0L;
	}

	/// <summary>
	/// Admits action and research values from 1 to 254 with a nonzero low nibble, under upper-case
	/// names. Dictionary.Add throws if two enum members give the same name.
	/// </summary>
	private void SetupConsts()
	{
		JVarContext.consts = new Dictionary<string, long>();
		foreach (EActionTypes eactionTypes in Enum.GetValues(typeof(EActionTypes)))
		{
			int value = (int)eactionTypes;
			if (value > 0 && value < 255 && (value & 15) != 0)
			{
				JVarContext.consts.Add(eactionTypes.ToString().ToUpper(), value);
			}
		}
		foreach (EResearchTypes eresearchTypes in Enum.GetValues(typeof(EResearchTypes)))
		{
			int value = (int)eresearchTypes;
			if (value > 0 && value < 255 && (value & 15) != 0)
			{
				JVarContext.consts.Add(eresearchTypes.ToString().ToUpper(), value);
			}
		}
		foreach (EParamTypes eparamTypes in Enum.GetValues(typeof(EParamTypes)))
		{
			if (eparamTypes != EParamTypes.UNDEFINED)
			{
				JVarContext.consts.Add(eparamTypes.ToString().ToUpper(), (long)eparamTypes);
			}
		}
		JVarContext.consts.Add("true", 1L);
		JVarContext.consts.Add("false", 0L);
		// 255 lies outside the 1 to 254 range admitted above.
		JVarContext.consts.Add("NOMEASURE", 255L);
		JVarContext.consts.Add("NORESEARCH", 255L);
	}

	/// <summary>
	/// Reads until the first context end tag. long.Parse throws on a missing or malformed val
	/// attribute.
	/// </summary>
	public void Load(XmlReader reader)
	{
		if (!reader.IsEmptyElement)
		{
			while (reader.Read())
			{
				XmlNodeType nodeType = reader.NodeType;
				if (nodeType == XmlNodeType.Element && reader.Name.ToLower() == "variable")
				{
					string name = reader.GetAttribute("name");
					long value = long.Parse(reader.GetAttribute("val"));
					if (this.vars.ContainsKey(name))
					{
						this.vars[name] = value;
					}
					else
					{
						this.vars.Add(name, value);
					}
				}
				else if (nodeType == XmlNodeType.EndElement && reader.Name.ToLower() == "context")
				{
					break;
				}
			}
		}
	}

	public void Save(XmlWriter writer)
	{
		// Nothing is written when there are no variables.
		if (this.vars.Count > 0)
		{
			writer.WriteStartElement("context");
			foreach (KeyValuePair<string, long> keyValuePair in this.vars)
			{
				writer.WriteStartElement("variable");
				writer.WriteAttributeString("name", keyValuePair.Key);
				writer.WriteAttributeString("val", keyValuePair.Value.ToString());
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}
	}

	public const string XML_ELEMENT = "context";

	public readonly JScenario scenario;

	private static Dictionary<string, long> consts;

	public Dictionary<string, long> vars = new Dictionary<string, long>();
}
