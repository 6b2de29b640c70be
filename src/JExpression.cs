/*
 * Parses and evaluates integer expressions from text by recursive splitting. ParseExpression trims
 * the string and resolves a leading bracketed group. It then splits at the loosest operator that
 * FindOperator locates, passing comparisons and logic to ParseCnd, and leaves end in number
 * parsing, exists(...) or ParseVariable. ParseVariable turns a name into a JExpression for a
 * keyword, a context counter or an aggregate over a target area, and GetValue reads that from the
 * scenario, the context or an Extra accumulator. The accumulators are filled by the per-cell
 * callbacks DJustCount, DParameters and DSpecies, and GetValueFunc picks one statistic from them.
 */
using UnityEngine;
using System.Collections.Generic;

public class JExpression
{
	//================================================================
	//= nested
	//================================================================
	public enum SubVarType {
		/// <summary>
		/// Statistic chosen by the member after the dot; ParseSubVar maps the lowercase names onto
		/// these values.
		/// </summary>
		UNDEFINED	= 0,
		MIN			= 1,
		MINCOUNT	= 2,
		MAX			= 3,
		MAXCOUNT	= 4,
		AVG			= 5,
		SUM			= 6,
		COUNT		= 7,
		COUNTNOTZERO = 8,
	};
	/// <summary>
	/// Kind of value an expression reads: COUNTER is a context variable, while MEASURE through
	/// SPECIES are aggregates over a target area.
	/// </summary>
	public enum VarType {
		UNDEFINED 	= 0,
		COUNTER		= 1,
		YEAR		= 2,
		BUDGET		= 3,
		YEAR_COST	= 4,
		MEASURE		= 5,
		RESEARCH	= 6,
		PARAMETER	= 7,
		SPECIES		= 8
	};

	/// <summary>
	/// Accumulator for one aggregate over one target area. Each constructor fixes the kind and sets
	/// the unused selectors to their none values, with species -1, so the Get* lookups can match on
	/// varType plus one selector.
	/// </summary>
	public class Extra
	{
		public readonly int targetId;
		public readonly VarType varType;
		public readonly EActionTypes actionType;
		public readonly EResearchTypes researchType;
		public readonly EParamTypes paramTypes;
		public readonly int species;
		/// <summary>
		/// Number of cells handed to the callback; COUNT returns it and AVG divides by it.
		/// </summary>
		public int total;
		public int notZero;
		/// <summary>
		/// Running sum of the values, returned directly by SUM; GetResearch also counts matching
		/// research points here.
		/// </summary>
		public int avgCount;
		/// <summary>
		/// Starts at int.MaxValue, as max starts at int.MinValue, so the first value always
		/// replaces it; if no cell is processed, MIN and MAX return these extremes.
		/// </summary>
		public int min = int.MaxValue;
		public int minCount;
		public int max = int.MinValue;
		public int maxCount;

		public Extra(int targetId, EActionTypes action)
		{
			this.targetId = targetId;
			varType = VarType.MEASURE;
			actionType = action;
			researchType = EResearchTypes.GeenResearch;
			paramTypes = EParamTypes.UNDEFINED;
			species = -1;
		}
		public Extra(int targetId, EResearchTypes research)
		{
			this.targetId = targetId;
			varType = VarType.RESEARCH;
			actionType = EActionTypes.GeenActie;
			researchType = research;
			paramTypes = EParamTypes.UNDEFINED;
			species = -1;
		}
		public Extra(int targetId, EParamTypes param)
		{
			this.targetId = targetId;
			varType = VarType.PARAMETER;
			actionType = EActionTypes.GeenActie;
			researchType = EResearchTypes.GeenResearch;
			paramTypes = param;
			species = -1;
		}
		public Extra(int targetId, int species)
		{
			this.targetId = targetId;
			varType = VarType.SPECIES;
			actionType = EActionTypes.GeenActie;
			researchType = EResearchTypes.GeenResearch;
			paramTypes = EParamTypes.UNDEFINED;
			this.species = species;
		}
	}

	public readonly string varName;
	public readonly VarType varType;
	public readonly SubVarType subVarType;
	public readonly int targetArea;
	public readonly int index;
	public readonly string errorStr;


	//================================================================
	//= static + Instance variabelen
	//================================================================
	static Dictionary<string, int> _dicSpecialFunctions;

	static Dictionary<string, int> _dicSpecialOperators;

	static Dictionary<string, int> _dicSpecialMemberVars;

	/// <summary>
	/// Error form: ParseExpression throws errorStr when it is non-null instead of evaluating.
	/// </summary>
	private JExpression(string name, string err)
	{
		varName = name;
		varType = VarType.UNDEFINED;
		subVarType = SubVarType.UNDEFINED;
		targetArea = -1;
		index = 0;
		errorStr = err;
	}
	/// <summary>
	/// Valid form; targetArea is -1 when the bracket argument has no comma, and index holds the
	/// enum value or species id that GetValue casts back.
	/// </summary>
	private JExpression(string name, VarType varType, SubVarType subVarType, int targetArea, int index)
	{
		this.varName = name;
		this.varType = varType;
		this.subVarType = subVarType;
		this.targetArea = targetArea;
		this.index = index;
		errorStr = null;
	}

	/// <summary>
	/// The Get* lookups search this list for an Extra with the same target, kind and selector
	/// before computing a new one; ClearCache empties it.
	/// </summary>
	static List<Extra> cache = new List<Extra>();


	//================================================================
	//= static public parse functie
	//================================================================
	static public long ParseCnd(string str, string cnd, JVarContext context, bool checkOnly)
	{
		// ParseExpression calls this only after FindOperator found cnd, so pos is a real split
		// point.
		int pos = FindOperator(str, cnd);
		long left = ParseExpression(str.Substring(0, pos), context, checkOnly);
		string rightStr = str.Substring(pos + cnd.Length);

		// In check mode both sides are parsed so their errors surface, but nothing is compared.
		if (checkOnly)
		{
			ParseExpression(rightStr, context, checkOnly);
			return 0L;
		}

		switch (cnd)
		{
			case "<=":
			return left <= ParseExpression(rightStr, context, checkOnly) ? 1L : 0L;

			case ">=":
			return left >= ParseExpression(rightStr, context, checkOnly) ? 1L : 0L;

			case "==":
			return left == ParseExpression(rightStr, context, checkOnly) ? 1L : 0L;

			case "!=":
			return left != ParseExpression(rightStr, context, checkOnly) ? 1L : 0L;

			case "<":
			return left < ParseExpression(rightStr, context, checkOnly) ? 1L : 0L;

			case ">":
			return left > ParseExpression(rightStr, context, checkOnly) ? 1L : 0L;

			// && and || skip the right side when the left already decides, so "0&&x" returns 0
			// without looking up x; every result is normalised to 1 or 0.
			case "&&":
			if (left == 0L)
				return 0L;
			return ParseExpression(rightStr, context, checkOnly) != 0L ? 1L : 0L;

			case "||":
			if (left != 0L)
				return 1L;
			return ParseExpression(rightStr, context, checkOnly) != 0L ? 1L : 0L;
		}
		return 0L;
	}

	/// <summary>
	/// Returns the index of the closeElt that matches the openElt at open, counting nesting: for
	/// "(a(b))c" with open 0 it returns 5. Throws when the string ends first.
	/// </summary>
	static public int FindClosing(string str, int open, char openElt, char closeElt)
	{
		int level = 0;
		for (int i = open; i < str.Length; i++)
		{
			if (str[i] == openElt)
				level++;
			else if (str[i] == closeElt)
			{
				level--;
				if (level == 0)
					return i;
			}
		}
		throw new System.Exception("Missende '" + closeElt + "'");
	}

	/// <summary>
	/// Last position of op outside () and [], or -1. A '-' at the start or after another operator
	/// is a sign, not a subtraction.
	/// </summary>
	static int FindOperator(string str, string op)
	{
		// Scanning right to left, ')' and ']' raise the depth and '(' and '[' lower it, so only
		// matches at depth 0 count and the rightmost one wins.
		int level = 0;
		for (int i = str.Length - 1; i >= 0; i--)
		{
			if (str[i] == ')' || str[i] == ']')
				level++;
			else if (str[i] == '(' || str[i] == '[')
				level--;
			else if (level == 0 && string.CompareOrdinal(str, i, op, 0, op.Length) == 0)
			{
				// In "3*-2" the '-' follows '*', so it is a sign and the search goes on; in "5 -
				// 2" the trimmed text before it ends in '5', so it splits there.
				string before = str.Substring(0, i).TrimEnd();
				if (op != "-" || (before.Length > 0 && "+-*/<>=!&|".IndexOf(before[before.Length - 1]) < 0))
					return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Splits on the last operator outside brackets, checked in this fixed order: ||, &amp;&amp;,
	/// comparisons, + -, * /. An operator checked earlier binds looser, so "a&lt;b&amp;&amp;c" splits
	/// at '&amp;&amp;', "2*3+4" splits at '+' and "10-2-3" at its second '-'.
	/// </summary>
	static public long ParseExpression(string str, JVarContext context, bool checkOnly)
	{
		str = str.Trim();
		if (string.IsNullOrEmpty(str))
			throw new System.Exception("Lege expressie");

		// expressie binnen haakjes
		if (str.StartsWith("("))
		{
			// A leading group is evaluated first and its value is spliced back in front of the
			// rest, so "(2+3)*4" becomes "5*4", giving 20.
			int endPos = FindClosing(str, 0, '(', ')');
			long val = ParseExpression(str.Substring(1, endPos-1), context, checkOnly);
			return ParseExpression(val.ToString() + str.Substring(endPos + 1), context, checkOnly);
		}

		if (FindOperator(str, "||") >= 0)
			return ParseCnd(str, "||", context, checkOnly);

		if (FindOperator(str, "&&") >= 0)
			return ParseCnd(str, "&&", context, checkOnly);

		if (FindOperator(str, "==") >= 0)
			return ParseCnd(str, "==", context, checkOnly);

		if (FindOperator(str, "!=") >= 0)
			return ParseCnd(str, "!=", context, checkOnly);

		if (FindOperator(str, "<=") >= 0)
			return ParseCnd(str, "<=", context, checkOnly);
	
		if (FindOperator(str, ">=") >= 0)
			return ParseCnd(str, ">=", context, checkOnly);

		// Checked after '<=' and '>=', so the single-character search never meets the '<' of a
		// '<=' left at depth 0.
		if (FindOperator(str, "<") >= 0)
			return ParseCnd(str, "<", context, checkOnly);

		if (FindOperator(str, ">") >= 0)
			return ParseCnd(str, ">", context, checkOnly);

		int tempPos = FindOperator(str, "+");
		// tempPos > 0 keeps a '+' at position 0 from splitting.
		if (tempPos > 0)
		{
			long val = ParseExpression(str.Substring(0, tempPos), context, checkOnly);
			long val2 = ParseExpression(str.Substring(tempPos + 1), context, checkOnly);
			return val + val2;
		}
		tempPos = FindOperator(str, "-");
		if (tempPos > 0)
		{
			long val = ParseExpression(str.Substring(0, tempPos), context, checkOnly);
			long val2 = ParseExpression(str.Substring(tempPos + 1), context, checkOnly);
			return val - val2;
		}
		tempPos = FindOperator(str, "*");
		// A '*' or '/' at position 0 is not treated as an operator; only '-' has a leading form,
		// handled below as negation. Of '*' and '/' the last one splits, so 2*3/4 is (2*3)/4.
		if (tempPos > 0 && tempPos > FindOperator(str, "/"))
		{
			long val = ParseExpression(str.Substring(0, tempPos), context, checkOnly);
			long val2 = ParseExpression(str.Substring(tempPos + 1), context, checkOnly);
			return val * val2;
		}
		tempPos = FindOperator(str, "/");
		if (tempPos > 0)
		{
			long val = ParseExpression(str.Substring(0, tempPos), context, checkOnly);
			long val2 = ParseExpression(str.Substring(tempPos + 1), context, checkOnly);
			// A zero divisor returns a fixed large constant rather than throwing; other divisions
			// truncate toward zero, so 7/2 is 3 and -7/2 is -3.
			return val2 == 0L ? 9999999999L : val / val2;
		}
		// Every other '-' is a sign; a leading one negates the rest, for example "-5" evaluates
		// as -(5).
		if (str[0] == '-')
		{
			long val1 = ParseExpression(str.Substring(1), context, checkOnly);
			return -val1;
		}

		// unaire operator
		char first = str[0];
		switch (first)
		{
		case '!':	long val2 = ParseExpression(str.Substring(1), context, checkOnly);
					// boolean alleen correct voor 0 of 1
					return val2 == 0L ? 1L : 0L;
		}
		
		// getal
		if (first >= '0' && first <= '9')
		{
			// long.Parse takes the whole remaining string, so text such as "3x" throws here.
			long val = long.Parse(str);
			return val;
		}
		// exists(name) becomes 1 or 0 from context.HasVar, and the remainder is then parsed, so
		// "exists(a)+1" gives 2 when a is defined.
		if (str.StartsWith("exists"))
		{
			//- altijd de remainder
			str = str.Substring(6).Trim();
			if (str.StartsWith("("))
			{
				int level = FindClosing(str, 0, '(', ')');
				string var = str.Substring(1, level - 1);
				int val = context.HasVar(var) ? 1 : 0;

				str = string.Concat(val.ToString(), str.Substring(level + 1));
				return ParseExpression(str, context, checkOnly);
			}
			throw new System.Exception("exists moet gevolgd worden met ( <variablenaam> ).");
		}

		// laat geen unknown variabelen toe (nog)
		var exp = ParseVariable(str, context, checkOnly);

		if (exp.errorStr != null)
			throw new System.Exception(exp.errorStr);

		return exp.GetValue(context);
	}

	static public SubVarType ParseSubVar(string str)
	{
		// Matching is case-insensitive through ToLower; unknown names give UNDEFINED, which
		// ParseVariable reports as an error.
		switch (str.ToLower())
		{
			case "min":
			return SubVarType.MIN;

			case "max":
			return SubVarType.MAX;

			case "mincount":
			return SubVarType.MINCOUNT;

			case "maxcount":
			return SubVarType.MAXCOUNT;

			case "avg":
			return SubVarType.AVG;

			case "sum":
			return SubVarType.SUM;

			case "count":
			return SubVarType.COUNT;

			case "countnz":
			return SubVarType.COUNTNOTZERO;
		}
		return SubVarType.UNDEFINED;
	}

	static public JExpression ParseVariable(string str, JVarContext context, bool checkOnly)
	{
		// Accepted shapes are name, name[arg], name.member and name[arg].member, split at the
		// first '[', ']' and '.'.
		int arrayS = str.IndexOf('[');
		int arrayE = str.IndexOf(']');
		string arrayArg = null;
		string member = null;
		string name = str;

		if (arrayS > 0 || arrayE > 0)
		{
			// A ']' with no '[' before it is an error.
			if (arrayS < 0 || arrayE < arrayS)
				return new JExpression(name, "[ ] verkeerd geplaatst bij '" + str + "'");

			arrayArg = str.Substring(arrayS + 1, arrayE - arrayS - 1);
			name = str.Substring(0, arrayS);
		}

		int memberPos = str.IndexOf('.');
		if (memberPos > 0)
		{
			// When brackets are present, the '.' must follow ']' directly.
			if (arrayE > 0 && memberPos != arrayE + 1)
				return new JExpression(name, ". operatie verkeerd geplaatst bij '" + str + "'");

			member = str.Substring(memberPos + 1);
			// Without brackets the name ends at the dot; with them it already ends at '['.
			if (arrayS < 0)
				name = str.Substring(0, memberPos);
		}

		// Keywords are matched before the context lookup, so a context variable named jaar, budget
		// or jaarkosten can't be reached as a counter.
		if (name.Equals("jaar"))
		{
			if (arrayArg != null || member != null)
				return new JExpression(name, "jaar heeft geen [] of . operand bij '" + str + "'");
			return new JExpression(name, VarType.YEAR, SubVarType.UNDEFINED, -1, 0);
		}

		if (name.Equals("budget"))
		{
			if (arrayArg != null || member != null)
				return new JExpression(name, "budget heeft geen [] of . operand bij '" + str + "'");
			return new JExpression(name, VarType.BUDGET, SubVarType.UNDEFINED, -1, 0);
		}

		if (name.Equals("jaarkosten"))
		{
			if (arrayArg != null || member != null)
				return new JExpression(name, "jaarkosten heeft geen [] of . operand bij '" + str + "'");
			return new JExpression(name, VarType.YEAR_COST, SubVarType.UNDEFINED, -1, 0);
		}

		if (name == "maatregel" || name == "onderzoek" || name == "soorten" || name == "waarden")
		{
			VarType vt = VarType.UNDEFINED;
			switch (name)
			{
				case "maatregel":
				vt = VarType.MEASURE;
				break;

				case "onderzoek":
				vt = VarType.RESEARCH;
				break;

				case "waarden":
				vt = VarType.PARAMETER;
				break;

				case "soorten":
				vt = VarType.SPECIES;
				break;
			}

			if (arrayArg == null)
				return new JExpression(name, name + " vereist [] operand met maatregel type '" + str + "'");

			if (member == null)
				return new JExpression(name, name + " vereist . operand count, min, mincount, max, maxcount, avg of sum '" + str + "'");

			SubVarType svt = ParseSubVar(member);
			if (svt == SubVarType.UNDEFINED)
				return new JExpression(name, name + " vereist . operand count, min, mincount, max, maxcount, avg of sum '" + str + "'");

			// A comma splits the bracket argument into target area and index, and both are
			// evaluated as expressions: "maatregel[2,5].count" gives targetArea 2 and index 5.
			int commaPos = arrayArg.IndexOf(',');
			if (commaPos > 0)
			{
				int target = (int)ParseExpression(arrayArg.Substring(0, commaPos), context, checkOnly);
				int idx = (int)ParseExpression(arrayArg.Substring(commaPos + 1), context, checkOnly);
				return new JExpression(name, vt, svt, target, idx);
			}

			// Without a comma commaPos is -1, so Substring(0) takes the whole argument as the
			// index and targetArea stays -1.
			int idx2 = (int)ParseExpression(arrayArg.Substring(commaPos + 1), context, checkOnly);
			return new JExpression(name, vt, svt, -1, idx2);
		}

		// Any other name must already exist in the context; otherwise the result carries an error.
		if (context.HasVar(name))
			return new JExpression(name, VarType.COUNTER, SubVarType.UNDEFINED, -1, 0);

		return new JExpression(name, "variable van onbekend type '" + name + "' : '" + str + "'");
	}

	/// <summary>
	/// Only counts visited cells, so only COUNT carries information and the other statistics keep
	/// their initial values.
	/// </summary>
	static void DJustCount(JCellData cell, int x, int y, object extra)
	{
		Extra ex = extra as Extra;

		ex.total++;
	}

	/// <summary>
	/// Adds one cell's parameter value to the statistics, keeping tie counts for min and max. For
	/// values 2, 5, 5 this gives total 3, sum 12, avg 4, min 2 with minCount 1, max 5 with maxCount
	/// 2 and notZero 3.
	/// </summary>
	static void DParameters(JCellData cell, int x, int y, object extra)
	{
		Extra ex = extra as Extra;

		ex.total++;
		int value = cell.GetData(ex.paramTypes, x, y);
		// Only positive values count as not zero; a negative value does not.
		if (value > 0)
			ex.notZero++;

		ex.avgCount += value;

		// min
		if (value < ex.min)
		{
			ex.min = value;
			ex.minCount = 1;
		}
		else if (value == ex.min)
			ex.minCount++;

		// max
		if (value > ex.max)
		{
			ex.max = value;
			ex.maxCount = 1;
		}
		else if (value == ex.max)
			ex.maxCount++;
	}

	/// <summary>
	/// Returns a matching Extra from the list, or builds one by passing DParameters to
	/// ProcessTargetArea for the target.
	/// </summary>
	static public Extra GetParameters(JVarContext context, int targetId, EParamTypes param)
	{
		foreach (Extra ex in cache)
			if (ex.targetId == targetId && ex.varType == VarType.PARAMETER && ex.paramTypes == param)
				return ex;
		
		Extra ex2 = new Extra(targetId, param);
		context.scenario.data.ProcessTargetArea(targetId, DParameters, ex2);
		
		return ex2;
	}

	static void DSpecies(JCellData cell, int x, int y, object extra)
	{
		Extra ex = extra as Extra;

		ex.total++;
		// Species values are multiplied by 100 before accumulating, so a cell value of 3 counts as
		// 300 in every statistic.
		int value = cell.GetSpeciesValue(x, y, ex.species) * 100;
		if (value > 0)
			ex.notZero++;
		
		ex.avgCount += value;
		
		// min
		if (value < ex.min)
		{
			ex.min = value;
			ex.minCount = 1;
		}
		else if (value == ex.min)
			ex.minCount++;
		
		// max
		if (value > ex.max)
		{
			ex.max = value;
			ex.maxCount = 1;
		}
		else if (value == ex.max)
			ex.maxCount++;
	}

	static public Extra GetSpecies(JVarContext context, int targetId, int speciesId)
	{
		foreach (Extra ex in cache)
			if (ex.targetId == targetId && ex.varType == VarType.SPECIES && ex.species == speciesId)
				return ex;

		Extra ex2 = new Extra(targetId, speciesId);
		context.scenario.data.ProcessTargetArea(targetId, DSpecies, ex2);

		return ex2;
	}

	static public void ClearCache()
	{
		cache.Clear();
	}

	/// <summary>
	/// Measures are counted through ProcessTargetAreaMeasure with DJustCount, so total is the cell
	/// count for this action.
	/// </summary>
	static public Extra GetMeasures(JVarContext context, int targetId, EActionTypes action)
	{
		foreach (Extra ex in cache)
			if (ex.targetId == targetId && ex.varType == VarType.MEASURE && ex.actionType == action)
				return ex;
		
		Extra ex2 = new Extra(targetId, action);
		context.scenario.data.ProcessTargetAreaMeasure(targetId, action, DJustCount, ex2);
		
		return ex2;
	}

	static public Extra GetResearch(JVarContext context, int targetId, EResearchTypes research)
	{
		foreach (Extra ex in cache)
			if (ex.targetId == targetId && ex.varType == VarType.RESEARCH && ex.researchType == research)
				return ex;
		
		Extra ex2 = new Extra(targetId, research);
		// Research types below 32 are counted from research points; the others go through
		// ProcessTargetAreaResearch with DJustCount.
		if ((int)research < 32)
		// research
		{
			// Points are read only in game mode; otherwise the Extra stays at zero.
			if (context.scenario.IsGameMode)
			{
				JScenarioProgress prog = context.scenario.progress;
				JResearchPoint[] researchPoints = prog.GetResearchPointsArray();

				JTerrainData data = context.scenario.data;

				// find researches
				foreach (JResearchPoint rp in researchPoints)
				{
					// A point counts once if any of its measurements has this type and its
					// position lies in the target map. The count goes into avgCount, so SUM
					// returns it while COUNT stays 0.
					bool found = false;
					foreach (JResearchPoint.Measurement m in rp.measurements)
						if (m.researchType == research)
						{
							found = true;
							break;
						}

					if (found && data.CheckTargetMapAt(targetId, rp.x, rp.y))
						ex2.avgCount++;
				}
			}
		}
		else
			context.scenario.data.ProcessTargetAreaResearch(targetId, research, DJustCount, ex2);
		
		return ex2;
	}



	/// <summary>
	/// AVG uses integer division and returns 0 for an empty area instead of dividing by zero.
	/// </summary>
	public long GetValueFunc(Extra e, SubVarType svt)
	{
		switch (svt)
		{
			case SubVarType.AVG:
			return e.total == 0 ? 0 : (e.avgCount / e.total);

			case SubVarType.MIN:
			return e.min;

			case SubVarType.MINCOUNT:
			return e.minCount;

			case SubVarType.MAX:
			return e.max;

			case SubVarType.MAXCOUNT:
			return e.maxCount;

			case SubVarType.SUM:
			return e.avgCount;

			case SubVarType.COUNT:
			return e.total;

			case SubVarType.COUNTNOTZERO:
			return e.notZero;
		}
		return 0L;
	}

	/// <summary>
	/// Aggregates fetch their Extra through the Get* lookups using targetArea, with index cast back
	/// to the matching enum or used as a species id.
	/// </summary>
	public long GetValue(JVarContext context)
	{
		JScenario s = context.scenario;
		switch (varType)
		{
			case VarType.UNDEFINED:
			return 0L;

			case VarType.COUNTER:
			return context.GetValue(varName);

			case VarType.YEAR:
			// Outside game mode, year and budget come from the scenario's start values and yearly
			// costs are 0.
			return s.IsGameMode ? s.progress.year : s.startYear;

			case VarType.BUDGET:
			return s.IsGameMode ? s.progress.budget : s.startBudget;

			case VarType.YEAR_COST:
			return s.IsGameMode ? s.progress.CalculateYearlyCosts() : 0L;

			case VarType.MEASURE:
			return GetValueFunc(GetMeasures(context, targetArea, (EActionTypes)index), subVarType);

			case VarType.RESEARCH: // research
			return GetValueFunc(GetResearch(context, targetArea, (EResearchTypes)index), subVarType);

			case VarType.PARAMETER:
			return GetValueFunc(GetParameters(context, targetArea, (EParamTypes)index), subVarType);

			case VarType.SPECIES:
			return GetValueFunc(GetSpecies(context, targetArea, index), subVarType);
		}
		return 0L;
	}

	/// <summary>
	/// Assigns only counters, year and budget. Year and budget are written only in game mode but
	/// still report true, with year truncated to int; every other kind returns false.
	/// </summary>
	public bool SetValue(JVarContext context, long val)
	{
		JScenario s = context.scenario;
		switch (varType)
		{
			case VarType.COUNTER:
			context.SetValue(varName, val);
			return true;

			case VarType.YEAR:
			if(s.IsGameMode)
				s.progress.year = (int)val;
			return true;

			case VarType.BUDGET:
			if(s.IsGameMode)
				s.progress.budget = val;
			return true;
		}
		return false;
	}
}
