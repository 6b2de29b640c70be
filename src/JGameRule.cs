/*
 * Holds one named script rule with a bit mask of trigger points. CompileScript compiles the rule
 * to an EcoBlock, and Execute runs it, which needs a successful compile first. Load and Save read
 * and write the name, mask and script as attributes of one XML element.
 */
using System;
using System.Collections.Generic;
using System.Xml;

public class JGameRule
{
	/// <summary>
	/// Flags combine with | into ruleMask; for example M_AFTER_LOAD | M_AFTER_SUCCESSION is 20.
	/// </summary>
	public const int M_AFTER_RESEARCH		= 1 << 0;
	public const int M_AFTER_MEASURE		= 1 << 1;
	public const int M_AFTER_LOAD			= 1 << 2;
	public const int M_BEFORE_SUCCESSION	= 1 << 3;
	public const int M_AFTER_SUCCESSION	 	= 1 << 4;
	public const int M_AFTER_ENCYCLOPEDIA 	= 1 << 5;

	public string ruleName;
	public int ruleMask;
	string script;

	public bool disabled;

	public JGameRule(string ruleName, int ruleMask, string script, bool isDisabled)
	{
		this.ruleName = ruleName;
		this.ruleMask = ruleMask;
		this.script = script; 
	}

	public void Disable()
	{
		disabled = true;
	}
	
	EcoBlock block;

	/// <summary>
	/// Returns null on success or an error text. block is cleared first, so after a failed compile
	/// Execute reports that no compiled script exists.
	/// </summary>
	public string CompileScript(EcoContext context)
	{
		string error = null;
		try
		{
			block = null;

			EcoScript ecoScript = new EcoScript();
			block = ecoScript.ParseBlock(context, script);
		}
		catch (EcoException e)
		{
			error = "Script fout: " + e.Message;
			UnityEngine.Debug.LogException(e);
		}
		catch (Exception e)
		{
			error = "Systeem fout: " + e.Message;
			UnityEngine.Debug.LogException(e);
		}

		return error;
	}
	
	public void SetScript(string script)
	{
		this.script = script;
	}
	
	public string GetScript()
	{
		return script;
	}
	
	public string Execute(EcoContext context)
	{
		if (block == null)
		{
			MyDebug.LogError("No compiled script for '" + ruleName + "'");
			return "No compiled script for '" + ruleName + "'";
		}

		string error = null;

		// store return stack
		List<Dictionary<string, EcoVar>> retStack = context.PopAllReturnStack();

		try
		{
			context.Push();

			// The script may set _disablerule to true, and its value after the run becomes
			// disabled.
			context.Set("_disablerule", false);
			block.Execute(context);
			disabled = (context.Get("_disablerule") as EcoBoolValue).v;
		}
		catch (EcoException e)
		{
			error = ruleName + ": Script fout: " + e.Message;
			MyDebug.LogError(error);
			UnityEngine.Debug.LogException(e);
		}
		catch (Exception e)
		{
			error = ruleName + ": Systeem fout: " + e.Message;
			MyDebug.LogError(error);
			UnityEngine.Debug.LogException(e);
		}

		context.PopAll();
		context.PushStackBack(retStack);

		return error;
	}
	
	public const string XML_ELEMENT = "gamerule";
	
	public static JGameRule Load(XmlTextReader reader)
	{
		string ruleName = reader.GetAttribute("name");
		// mask must be an integer attribute or int.Parse throws; disabled is neither read nor
		// written.
		int ruleMask = int.Parse(reader.GetAttribute("mask"));
		string script = reader.GetAttribute("script");
		
		JIOUtils.ReadUntilEndElement(reader, XML_ELEMENT);
		
		return new JGameRule(ruleName, ruleMask, script, false);
	}
	
	public void Save(XmlTextWriter writer)
	{
		writer.WriteStartElement(XML_ELEMENT);
		writer.WriteAttributeString("name", ruleName);
		writer.WriteAttributeString("mask", ruleMask.ToString());
		writer.WriteAttributeString("script", script);
		writer.WriteEndElement();
	}
}
