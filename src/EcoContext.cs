using System.Collections.Generic;
using System.Globalization;
using System.Xml;

/// <summary>
/// The script state of a scenario: its functions and a stack of variable frames, the globals at
/// the bottom.
/// </summary>
public class EcoContext
{
	public readonly JScenario scenario;
	public Dictionary<string, EcoBaseFunction> functions = new Dictionary<string, EcoBaseFunction>();

	List<Dictionary<string, EcoVar>> stack = new List<Dictionary<string, EcoVar>>();

	public EcoContext(JScenario scenario)
	{
		this.scenario = scenario;
		stack.Add(new Dictionary<string, EcoVar>());
	}

	public void Push()
	{
		stack.Add(new Dictionary<string, EcoVar>());
	}

	internal void Pop()
	{
		stack.RemoveAt(stack.Count - 1);
	}

	/// <summary>
	/// Removes all frames but the globals.
	/// </summary>
	public void PopAll()
	{
		stack.RemoveRange(1, stack.Count - 1);
	}

	/// <summary>
	/// Removes all frames but the globals and returns them, for PushStackBack.
	/// </summary>
	public List<Dictionary<string, EcoVar>> PopAllReturnStack()
	{
		List<Dictionary<string, EcoVar>> frames = stack.GetRange(1, stack.Count - 1);
		PopAll();
		return frames;
	}

	public void PushStackBack(List<Dictionary<string, EcoVar>> stack)
	{
		this.stack.AddRange(stack);
	}

	/// <summary>
	/// Sets name in the top frame.
	/// </summary>
	public void Set(string name, bool value)
	{
		Set(name, EcoBoolValue.Cast(value));
	}

	internal void Set(string name, EcoValue value)
	{
		stack[stack.Count - 1][name] = new EcoVar(value);
	}

	public EcoValue Get(string name)
	{
		return Find(name).value;
	}

	/// <summary>
	/// The variable name, searched from the top frame down to the globals.
	/// </summary>
	internal EcoVar Find(string name)
	{
		for (int i = stack.Count - 1; i >= 0; i--)
		{
			EcoVar var;
			if (stack[i].TryGetValue(name, out var))
			{
				return var;
			}
		}
		throw new EcoException("unknown name '" + name + "'");
	}

	/// <summary>
	/// Changes the variable name where it is found, otherwise creates it as a global.
	/// </summary>
	internal void Assign(string name, EcoValue value)
	{
		for (int i = stack.Count - 1; i >= 0; i--)
		{
			EcoVar var;
			if (stack[i].TryGetValue(name, out var))
			{
				var.value = value;
				return;
			}
		}
		stack[0][name] = new EcoVar(value);
	}

	/// <summary>
	/// Writes each global as a variable element.
	/// </summary>
	public void SaveVars(XmlTextWriter writer)
	{
		foreach (KeyValuePair<string, EcoVar> pair in stack[0])
		{
			writer.WriteStartElement("variable");
			writer.WriteAttributeString("name", pair.Key);
			writer.WriteAttributeString("kind", pair.Value.value.Kind);
			writer.WriteAttributeString("value", pair.Value.value.ToString());
			writer.WriteEndElement();
		}
	}

	/// <summary>
	/// Reads the global of the variable element the reader is on; the reader does not move.
	/// </summary>
	public void LoadVar(XmlTextReader reader)
	{
		string name = reader.GetAttribute("name");
		string text = reader.GetAttribute("value");
		EcoValue value;
		switch (reader.GetAttribute("kind"))
		{
			case "number":
				value = new EcoNumberValue(double.Parse(text, CultureInfo.InvariantCulture));
				break;
			case "bool":
				value = EcoBoolValue.Cast(text == "true");
				break;
			case "tile":
				string[] xy = text.Split(',');
				value = new EcoTileVar(this, int.Parse(xy[0]), int.Parse(xy[1]), name);
				break;
			default:
				throw new EcoException("variable '" + name + "' has an unknown kind");
		}
		stack[0][name] = new EcoVar(value);
	}
}
