using System;
using System.Collections.Generic;

/// <summary>
/// Looks enum values up by name, ignoring case, and gives UNDEFINED for an unknown name.
/// </summary>
public static class EnumExtensions
{
	public static EParamTypes GetParamType(this string name)
	{
		return Lookup(name, EParamTypes.UNDEFINED);
	}

	public static EActionTypes GetActionType(string name)
	{
		return Lookup(name, EActionTypes.UNDEFINED);
	}

	public static EResearchTypes GetResearchType(string name)
	{
		return Lookup(name, EResearchTypes.UNDEFINED);
	}

	/// <summary>
	/// The actions of the group: the high nibble is the group and the low nibble is not zero.
	/// </summary>
	public static EActionTypes[] GetActionTypesForGroup(EActionGroups group)
	{
		List<EActionTypes> actions = new List<EActionTypes>();
		foreach (EActionTypes action in Enum.GetValues(typeof(EActionTypes)))
		{
			if (((int)action & 0xF0) == (int)group && ((int)action & 0x0F) != 0)
			{
				actions.Add(action);
			}
		}
		return actions.ToArray();
	}

	private static T Lookup<T>(string name, T undefined) where T : struct
	{
		foreach (string enumName in Enum.GetNames(typeof(T)))
		{
			if (string.Equals(enumName, name, StringComparison.OrdinalIgnoreCase))
			{
				return (T)Enum.Parse(typeof(T), enumName);
			}
		}
		return undefined;
	}
}
