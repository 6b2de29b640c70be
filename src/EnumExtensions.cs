using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

public static class EnumExtensions
{
	public static EParamTypes GetParamType(this string name) { throw new NotImplementedException(); }
	public static EActionTypes GetActionType(string name) { throw new NotImplementedException(); }
	public static EResearchTypes GetResearchType(string name) { throw new NotImplementedException(); }
	public static EActionTypes[] GetActionTypesForGroup(EActionGroups group) { throw new NotImplementedException(); }
}
