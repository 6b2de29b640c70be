/*
 * Tests the game's two script languages. The older integer expression language is evaluated by
 * JExpression against a scenario's oldContext. The statement language is parsed by EcoScript into
 * blocks and run against an EcoContext. Most tests load the sample scenario through TestScene:
 * with true it is a running game with progress, and with false it is the editor view, where
 * progress-backed values read as defaults or zero. Game rules compile and run these scripts and
 * report failures as strings rather than exceptions. The tests also check that rules round-trip
 * through XML and that script globals survive a savegame.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Xunit;

public class ScriptTests
{
	/// <summary>
	/// The false argument asks for a real evaluation. With true the expression is only checked:
	/// both sides of &amp;&amp; and || are visited and the result is always 0, as
	/// ExpressionPrecedenceFollowsSplitOrder shows. Truth values come back as 1 or 0.
	/// </summary>
	static long Eval(JScenario s, string expression)
	{
		return JExpression.ParseExpression(expression, s.oldContext, false);
	}

	/// <summary>
	/// Assert.Throws matches the exact type Exception, so a derived exception fails the assertion;
	/// ExpressionErrors uses ThrowsAny for the FormatException case.
	/// </summary>
	static string EvalError(JScenario s, string expression)
	{
		return Assert.Throws<Exception>(() => Eval(s, expression)).Message;
	}

	/// <summary>
	/// The whole script is parsed before any statement runs, so a syntax error on a later line
	/// keeps earlier lines and function definitions from taking effect.
	/// </summary>
	static void Run(EcoContext context, string script)
	{
		new EcoScript().ParseBlock(context, script).Execute(context);
	}

	/// <summary>
	/// Messages from the statement language start with "line N:", and that line number is counted
	/// from the script's own line breaks.
	/// </summary>
	static string RunError(EcoContext context, string script)
	{
		return Assert.Throws<EcoException>(() => Run(context, script)).Message;
	}

	/// <summary>
	/// Numbers in the statement language are doubles. The cast throws if the global holds another
	/// kind, and context.Get throws EcoException for an unknown name.
	/// </summary>
	static double Num(EcoContext context, string name)
	{
		return ((EcoNumberValue)context.Get(name)).v;
	}

	static bool Bool(EcoContext context, string name)
	{
		return ((EcoBoolValue)context.Get(name)).v;
	}

	// A rule condition over the year, the budget and a counter of the sample scenario.
	[Fact]
	public void ExpressionReadsGameState()
	{
		// Counters set on oldContext can be read by name in the same expressions that read the
		// year and the budget.
		JScenario s = TestScene.LoadSample(true);
		s.progress.year = 2012;
		s.oldContext.SetValue("bezoek", 3);
		Assert.Equal(1L, Eval(s, "jaar==2012"));
		// (2012 - 2010) * 3 gives 6.
		Assert.Equal(6L, Eval(s, "(jaar-2010)*bezoek"));
		Assert.Equal(1L, Eval(s, "(jaar>2011)&&exists(bezoek)"));
		// The sample budget is 100000, so the strict comparison yields 0.
		Assert.Equal(0L, Eval(s, "budget<100000"));
	}

	// Operators split in a fixed order; an operator found earlier binds looser, equal ones group
	// from the left, and brackets are split only inside.
	[Fact]
	public void ExpressionPrecedenceFollowsSplitOrder()
	{
		JScenario s = TestScene.LoadSample(false);
		// "+" is split first, giving 2*3 and 4, so the result is 6 + 4 = 10.
		Assert.Equal(10L, Eval(s, "2*3+4"));
		Assert.Equal(14L, Eval(s, "2*(3+4)"));
		// Left grouping gives (10-2)-3 = 5 and not 10-(2-3) = 11.
		Assert.Equal(5L, Eval(s, "10-2-3"));
		Assert.Equal(-5L, Eval(s, "-2-3"));
		Assert.Equal(2L, Eval(s, "8/2/2"));
		// Integer division runs left to right: 6 / 4 truncates to 1.
		Assert.Equal(1L, Eval(s, "2*3/4"));
		// The second minus has no left operand, so it is read as unary: 3 - (-2) = 5.
		Assert.Equal(5L, Eval(s, "3--2"));
		Assert.Equal(-6L, Eval(s, "2*-3"));
		Assert.Equal(-5L, Eval(s, " -5 "));
		Assert.Equal(3L, Eval(s, "7/2"));
		// Dividing by zero does not throw; it yields this fixed large value.
		Assert.Equal(9999999999L, Eval(s, "1/0"));
		Assert.Equal(1L, Eval(s, "!0"));
		Assert.Equal(0L, Eval(s, "!7"));
		Assert.Equal(1L, Eval(s, "1+2<=3"));
		Assert.Equal(0L, Eval(s, "3>=4"));
		Assert.Equal(0L, Eval(s, "2!=2"));
		Assert.Equal(1L, Eval(s, "1<2==1"));
		Assert.Equal(0L, Eval(s, "0&&1<2"));
		Assert.Equal(1L, Eval(s, "1<2&&2<3"));
		Assert.Equal(1L, Eval(s, "1&&(2<3)"));
		Assert.Equal(1L, Eval(s, "!(1==2)"));
		Assert.Equal(1L, Eval(s, "1||0&&0"));
		// The result of || is normalised to 1, not the operand 5.
		Assert.Equal(1L, Eval(s, "0||5"));
		// && and || skip the right side, except when only checking
		Assert.Equal(0L, Eval(s, "0&&onbekend"));
		Assert.Equal(1L, Eval(s, "1||onbekend"));
		Assert.Throws<Exception>(() => Eval(s, "1&&onbekend"));
		// In check mode the skipped right side is still resolved, so the unknown name throws.
		Assert.Throws<Exception>(() => JExpression.ParseExpression("0&&onbekend", s.oldContext, true));
		Assert.Equal(0L, JExpression.ParseExpression("1==1", s.oldContext, true));
	}

	[Fact]
	public void ExpressionYearBudgetCountersConstantsExists()
	{
		JScenario editor = TestScene.LoadSample(false);
		// The editor reads the scenario start year and start budget.
		Assert.Equal(2010L, Eval(editor, "jaar"));
		Assert.Equal(100000L, Eval(editor, "budget"));
		// Writing the year in the editor reports success but changes nothing, because the year
		// read comes from the scenario.
		Assert.True(JExpression.ParseVariable("jaar", editor.oldContext, false).SetValue(editor.oldContext, 2030));
		Assert.Equal(2010L, Eval(editor, "jaar"));

		JScenario s = TestScene.LoadSample(true);
		s.progress.year = 2015;
		s.progress.budget = 250;
		Assert.Equal(2016L, Eval(s, "jaar+1"));
		Assert.Equal(500L, Eval(s, "budget*2"));
		// In a running game, writing budget goes straight into progress.budget.
		JExpression.ParseVariable("budget", s.oldContext, false).SetValue(s.oldContext, 75);
		Assert.Equal(75L, s.progress.budget);
		// A single mowing tile gives yearly costs of 12, and the expression reads the same value
		// as CalculateYearlyCosts.
		s.progress.GetMeasureMap(EActionTypes.MaaienZomerAfvoeren).GetCell(0, 0).Set(50, 60, (int)EActionTypes.MaaienZomerAfvoeren & 15);
		Assert.Equal(s.progress.CalculateYearlyCosts(), Eval(s, "jaarkosten"));
		Assert.Equal(12L, Eval(s, "jaarkosten"));
		Assert.Equal(0L, Eval(editor, "jaarkosten"));
		// Area members are read-only, so SetValue returns false.
		Assert.False(JExpression.ParseVariable("waarden[4].max", s.oldContext, false).SetValue(s.oldContext, 1));

		// counters, with their defaults; constants win over counters of the same name
		Assert.Equal(61441L, Eval(s, "LASTMEASURE"));
		Assert.Equal(255L, Eval(s, "LASTRESEARCH"));
		s.oldContext.SetValue("score", 7);
		Assert.Equal(14L, Eval(s, "score*2"));
		// Named constants resolve before counters do.
		Assert.Equal(0x23L, Eval(s, "MAAIENZOMERAFVOEREN"));
		Assert.Equal(4L, Eval(s, "GRONDWATERHOOG"));
		Assert.Equal(255L, Eval(s, "NOMEASURE"));
		Assert.Equal(1L, Eval(s, "true"));
		// A counter named like a constant stays hidden behind that constant.
		s.oldContext.SetValue("true", 5);
		Assert.Equal(1L, Eval(s, "true"));
		// A counter that was never set reads as 0, which is why exists is needed to tell it apart
		// from a stored 0.
		Assert.Equal(0L, s.oldContext.GetValue("nergens"));

		Assert.Equal(1L, Eval(s, "exists(score)"));
		Assert.Equal(0L, Eval(s, "exists(nergens)"));
		// exists binds only to its own brackets, even with a space before them, so this reads as 0
		// + 1.
		Assert.Equal(1L, Eval(s, "exists (nergens)+1"));
	}

	// Measures, research, species and parameters counted over the reserve (no target) or a target area.
	[Fact]
	public void ExpressionAreaMembers()
	{
		JScenario s = TestScene.LoadSample(true);
		JTerrainData data = s.data;
		// Three target tiles with ground-water values 0, 30, 30 and species 1 values 2, 3, 0.
		int[] xs = { 20, 21, 22 };
		int[] water = { 0, 30, 30 };
		int[] flowers = { 2, 3, 0 };
		for (int i = 0; i < 3; i++)
		{
			data.SetTarget(5, xs[i], 60);
			data.SetData(EParamTypes.GrondWaterHoog, xs[i], 60, (byte)water[i]);
			data.SetSpecies(xs[i], 60, 1, flowers[i]);
		}
		// outside the reserve: no target bit is set
		data.SetTarget(5, 2, 60);
		data.SetData(EParamTypes.GrondWaterHoog, 2, 60, 200);

		// The tile at x = 2 carries target 5 but lies outside the reserve, so only three tiles
		// count. sum 60 / count 3 = avg 20; min 0 occurs once; max 30 occurs twice; countnz 2.
		Assert.Equal(3L, Eval(s, "waarden[5,GRONDWATERHOOG].count"));
		Assert.Equal(60L, Eval(s, "waarden[5,GRONDWATERHOOG].sum"));
		Assert.Equal(20L, Eval(s, "waarden[5,GRONDWATERHOOG].avg"));
		Assert.Equal(0L, Eval(s, "waarden[5,GRONDWATERHOOG].min"));
		Assert.Equal(1L, Eval(s, "waarden[5,GRONDWATERHOOG].mincount"));
		Assert.Equal(30L, Eval(s, "waarden[5,GRONDWATERHOOG].max"));
		Assert.Equal(2L, Eval(s, "waarden[5,GRONDWATERHOOG].MaxCount"));
		Assert.Equal(2L, Eval(s, "waarden[5,GRONDWATERHOOG].countnz"));
		// An area with no tiles leaves min at int.MaxValue and gives avg 0 instead of dividing by
		// zero.
		Assert.Equal((long)int.MaxValue, Eval(s, "waarden[6,GRONDWATERHOOG].min"));
		Assert.Equal(0L, Eval(s, "waarden[6,GRONDWATERHOOG].avg"));
		// Species values 2 and 3 are read as 200 and 300, giving sum 500, max 300 and two nonzero
		// tiles.
		Assert.Equal(500L, Eval(s, "soorten[5,1].sum"));
		Assert.Equal(300L, Eval(s, "soorten[5,1].max"));
		Assert.Equal(2L, Eval(s, "soorten[5,1].countnz"));

		// Without a target, waarden counts every tile for which NeedCalculateSuccession holds, so
		// the same count is built here by hand.
		int reserve = 0;
		for (int y = 0; y < data.height; y++)
			for (int x = 0; x < data.width; x++)
				if (data.NeedCalculateSuccession(x, y))
					reserve++;
		// This check makes sure the reserve is neither empty nor the whole map, so the comparison
		// below means something.
		Assert.True(reserve > 0 && reserve < data.width * data.height);
		Assert.Equal((long)reserve, Eval(s, "waarden[GRONDWATERHOOG].count"));

		// a tile of the mowing group holds the low nibble of its action
		JAreaMapCell mow = s.progress.GetMeasureMap(EActionTypes.MaaienZomerAfvoeren).GetCell(0, 0);
		// Value 3 is MAAIENZOMERAFVOEREN's low nibble (0x23 & 15). (20,60) and (30,30) count;
		// (2,60) is outside the reserve. With target 5 only (20,60) remains. Value 1 at (21,60) is
		// counted under MAAIENZOMERNAJAARAFVOEREN.
		mow.Set(20, 60, 3);
		mow.Set(30, 30, 3);
		mow.Set(21, 60, 1);
		mow.Set(2, 60, 3);
		Assert.Equal(2L, Eval(s, "maatregel[MAAIENZOMERAFVOEREN].count"));
		Assert.Equal(1L, Eval(s, "maatregel[5,MAAIENZOMERAFVOEREN].count"));
		Assert.Equal(1L, Eval(s, "maatregel[MAAIENZOMERNAJAARAFVOEREN].count"));
		Assert.Equal(0L, Eval(s, "maatregel[KAPPEN].count"));

		JResearchPoint inside = new JResearchPoint { x = 20, y = 60 };
		inside.measurements.Add(new JResearchPoint.Measurement { researchType = EResearchTypes.BodemSamenstelling });
		JResearchPoint outside = new JResearchPoint { x = 2, y = 60 };
		outside.measurements.Add(new JResearchPoint.Measurement { researchType = EResearchTypes.BodemSamenstelling });
		JResearchPoint other = new JResearchPoint { x = 21, y = 60 };
		other.measurements.Add(new JResearchPoint.Measurement { researchType = EResearchTypes.VoedselGraad });
		// The point at (2,60) is outside the reserve, so only one soil measurement counts. The
		// nutrient point at (21,60) lies in target 5.
		s.progress.AddResearchPoint(inside);
		s.progress.AddResearchPoint(outside);
		s.progress.AddResearchPoint(other);
		Assert.Equal(1L, Eval(s, "onderzoek[BODEMSAMENSTELLING].sum"));
		Assert.Equal(1L, Eval(s, "onderzoek[5,VOEDSELGRAAD].sum"));
		Assert.Equal(0L, Eval(s, "onderzoek[WATERHUISHOUDING].sum"));

		JAreaMapCell survey = s.progress.GetInventarisationMap().GetCell(0, 0);
		// Inventory values 1, 1, 2 give two tiles for INVENTARISATIE1 and one for INVENTARISATIE2.
		survey.Set(20, 60, 1);
		survey.Set(21, 60, 1);
		survey.Set(22, 60, 2);
		Assert.Equal(2L, Eval(s, "onderzoek[5,INVENTARISATIE1].count"));
		Assert.Equal(1L, Eval(s, "onderzoek[INVENTARISATIE2].count"));

		// in the editor there is no progress: measures count nothing
		JScenario editor = TestScene.LoadSample(false);
		Assert.Equal(0L, Eval(editor, "maatregel[MAAIENZOMERAFVOEREN].count"));
		Assert.Equal(0L, Eval(editor, "onderzoek[BODEMSAMENSTELLING].sum"));
	}

	[Fact]
	public void ExpressionErrors()
	{
		JScenario s = TestScene.LoadSample(true);
		// Blank input and a missing right operand both end in an empty sub-expression.
		Assert.Equal("Lege expressie", EvalError(s, "  "));
		Assert.Equal("Lege expressie", EvalError(s, "1+"));
		Assert.Equal("Missende ')'", EvalError(s, "(1+2"));
		// Names are case-sensitive: "Jaar" is not the year.
		Assert.Equal("variable van onbekend type 'Jaar' : 'Jaar'", EvalError(s, "Jaar"));
		Assert.Equal("jaar heeft geen [] of . operand bij 'jaar.min'", EvalError(s, "jaar.min"));
		Assert.Equal("budget heeft geen [] of . operand bij 'budget[1]'", EvalError(s, "budget[1]"));
		Assert.Equal("waarden vereist [] operand met maatregel type 'waarden.max'", EvalError(s, "waarden.max"));
		Assert.Equal("soorten vereist . operand count, min, mincount, max, maxcount, avg of sum 'soorten[0]'", EvalError(s, "soorten[0]"));
		Assert.Equal("maatregel vereist . operand count, min, mincount, max, maxcount, avg of sum 'maatregel[1].median'", EvalError(s, "maatregel[1].median"));
		Assert.Equal("[ ] verkeerd geplaatst bij 'onderzoek]1[.sum'", EvalError(s, "onderzoek]1[.sum"));
		Assert.Equal(". operatie verkeerd geplaatst bij 'waarden[4] .max'", EvalError(s, "waarden[4] .max"));
		// An area index must be a constant or a known name.
		Assert.Equal("variable van onbekend type 'x' : 'x'", EvalError(s, "waarden[x].max"));
		Assert.Equal("exists moet gevolgd worden met ( <variablenaam> ).", EvalError(s, "exists score"));
		// Text that starts with a digit is parsed as a number, and "5x" fails in that conversion.
		Assert.ThrowsAny<FormatException>(() => Eval(s, "5x"));
	}

	// The sample's weir rule: compiled at load, its functions move the ground water of a tile.
	[Fact]
	public void SampleRuleFunctionsChangeTiles()
	{
		JScenario s = TestScene.LoadSample(true);
		// Execute returns null on success and an error string otherwise.
		JGameRule rule = s.gameRules[0];
		Assert.Equal("Stuwen", rule.ruleName);
		Assert.Null(rule.Execute(s.context));
		Assert.False(rule.disabled);

		int before = s.data.GetData(EParamTypes.GrondWaterHoog, 40, 45);
		int low = s.data.GetData(EParamTypes.GrondWaterLaag, 40, 45);
		// The functions defined by the rule's script can be looked up in context.functions once
		// the rule has run.
		EcoBaseFunction influence = s.context.functions["Object1Invloed"];
		EcoValue tile = new EcoTileVar(s.context, 40, 45, "tile");
		// With true both ground-water levels of the tile rise by 20, capped at 255. Calling it
		// again with false lowers the high level back.
		influence.Execute(s.context, new EcoValue[] { tile, new EcoNumberValue(0L), new EcoNumberValue(20L), EcoBoolValue.Cast(true) });
		Assert.Equal(Math.Min(255, before + 20), s.data.GetData(EParamTypes.GrondWaterHoog, 40, 45));
		Assert.Equal(Math.Min(255, low + 20), s.data.GetData(EParamTypes.GrondWaterLaag, 40, 45));
		influence.Execute(s.context, new EcoValue[] { tile, new EcoNumberValue(0L), new EcoNumberValue(20L), EcoBoolValue.Cast(false) });
		Assert.Equal(before, s.data.GetData(EParamTypes.GrondWaterHoog, 40, 45));

		// Object1Item records the weir number in the global laatsteStuw.
		s.context.functions["Object1Item"].Execute(s.context, new EcoValue[] { new EcoNumberValue(1L), EcoBoolValue.Cast(true) });
		Assert.Equal(1.0, Num(s.context, "laatsteStuw"));
	}

	// Rules of a scenario written to a temp folder: one disables itself, one does not compile, one fails while running.
	[Fact]
	public void GameRuleExecuteDisableAndErrors()
	{
		string folder = TestScene.TempFolder();
		Directory.CreateDirectory(folder + "Regels");
		// Mask 16 is read back as M_AFTER_SUCCESSION.
		File.WriteAllText(folder + "Regels" + Path.DirectorySeparatorChar + "scenario.xml",
			"<scenario startyear=\"2000\" startbudget=\"10\">\n" +
			"<gamerule name=\"Eenmalig\" mask=\"16\" script=\"teller = teller + 1;\nif (teller >= 2)\n{\n\t_disablerule = true;\n}\"/>\n" +
			"<gamerule name=\"Kapot\" mask=\"1\" script=\"a = 1;\nb = (a + ;\"/>\n" +
			"<gamerule name=\"Fout\" mask=\"4\" script=\"c = 1;\nd = onbekend;\"/>\n" +
			"</scenario>\n");
		// scenariosPath is static and must point at the temp folder before Load.
		JConfig.scenariosPath = folder;
		// Loading succeeds even though "Kapot" fails to compile; that rule is simply left without
		// a compiled script.
		JScenario s = JScenario.Load("Regels", null, true, true);
		EcoContext context = s.context;
		Assert.Equal(3, s.gameRules.Count);
		Assert.Equal(JGameRule.M_AFTER_SUCCESSION, s.gameRules[0].ruleMask);

		// The rule reads teller before it assigns it, so the global has to exist first.
		Run(context, "teller = 0;");
		JGameRule once = s.gameRules[0];
		// The first run leaves teller at 1. The second reaches 2, sets _disablerule, and the rule
		// becomes disabled.
		Assert.Null(once.Execute(context));
		Assert.False(once.disabled);
		Assert.Null(once.Execute(context));
		Assert.True(once.disabled);
		Assert.Equal(2.0, Num(context, "teller"));
		// _disablerule is taken out of the globals after each run.
		Assert.Throws<EcoException>(() => context.Get("_disablerule"));

		JGameRule broken = s.gameRules[1];
		// CompileScript returns the compile error prefixed with "Script fout:" and runs none of
		// the script, so a is never set.
		Assert.Equal("No compiled script for 'Kapot'", broken.Execute(context));
		Assert.Equal("Script fout: line 2: expected a value but found ';'", broken.CompileScript(context));
		Assert.Throws<EcoException>(() => context.Get("a"));
		// A new script needs CompileScript before Execute can use it.
		broken.SetScript("b = 2;");
		Assert.Null(broken.CompileScript(context));
		Assert.Null(broken.Execute(context));
		Assert.Equal(2.0, Num(context, "b"));

		// A runtime error is prefixed with the rule name ("Fout"), while the statements before the
		// failing line keep their effects.
		Assert.Equal("Fout: Script fout: line 2: unknown name 'onbekend'", s.gameRules[2].Execute(context));
		Assert.Equal(1.0, Num(context, "c"));
		Assert.Throws<EcoException>(() => context.Get("_disablerule"));

		// _disablerule holds a number instead of a bool here, which is reported as a system error
		// under the rule's name.
		JGameRule odd = new JGameRule("Raar", 0, "_disablerule = 1;", false);
		Assert.Null(odd.CompileScript(context));
		Assert.StartsWith("Raar: Systeem fout: ", odd.Execute(context));
		// A null script cannot be compiled.
		Assert.StartsWith("Systeem fout: ", new JGameRule("Leeg", 0, null, false).CompileScript(context));
	}

	[Fact]
	public void GameRuleXmlRoundTrip()
	{
		string script = "a = 1;\nif (a < 2 && true)\n{\n\tb = a +;\n}";
		JGameRule rule = new JGameRule("Test & <regel>", JGameRule.M_AFTER_LOAD | JGameRule.M_AFTER_MEASURE, script, false);
		// The disabled state is not written, so the rule loads as enabled.
		rule.Disable();
		StringWriter text = new StringWriter();
		XmlTextWriter writer = new XmlTextWriter(text);
		writer.WriteStartElement("rules");
		rule.Save(writer);
		writer.WriteEndElement();
		writer.Close();
		// a rule with child content, followed by another rule
		string xml = text.ToString().Replace("</rules>",
			"<gamerule name=\"B\" mask=\"8\" script=\"x = 1;\"><gamerule name=\"C\" mask=\"0\" script=\"\"/></gamerule><gamerule name=\"D\" mask=\"32\" script=\"\"/></rules>");

		List<JGameRule> loaded = new List<JGameRule>();
		XmlTextReader reader = new XmlTextReader(new StringReader(xml));
		while (reader.Read())
			if (reader.NodeType == XmlNodeType.Element && reader.Name == JGameRule.XML_ELEMENT)
				loaded.Add(JGameRule.Load(reader));

		Assert.Equal(3, loaded.Count);
		Assert.Equal("Test & <regel>", loaded[0].ruleName);
		// M_AFTER_LOAD | M_AFTER_MEASURE reads back as 6.
		Assert.Equal(6, loaded[0].ruleMask);
		Assert.Equal(script, loaded[0].GetScript());
		Assert.False(loaded[0].disabled);
		Assert.Equal("B", loaded[1].ruleName);
		Assert.Equal(8, loaded[1].ruleMask);
		Assert.Equal("D", loaded[2].ruleName);

		// the line breaks survive, so errors keep their line
		JScenario s = TestScene.LoadSample(true);
		Assert.Equal("Script fout: line 4: expected a value but found ';'", loaded[0].CompileScript(s.context));
	}

	[Fact]
	public void EcoPrecedenceFunctionsAndReturn()
	{
		JScenario s = TestScene.LoadSample(true);
		EcoContext c = s.context;
		// 1 + 2 * 3 = 7; -2 * 3 + 8 / 4 = -4; 7 / 2 is real division (3.5), unlike in the old
		// expressions. f is (1<2) == (3>4), which is false. i and j never evaluate nope.
		Run(c,
			"a = 1 + 2 * 3;\n" +
			"b = 10 - 2 - 3;\n" +
			"c = -2 * 3 + 8 / 4;\n" +
			"d = 7 / 2; // comment\n" +
			"e = (1 + 2) * 3;\n" +
			"f = 1 < 2 == 3 > 4;\n" +
			"g = !false && 2 + 2 == 4 || false;\n" +
			"h = 2.5 * 2 >= 5;\n" +
			"i = false && nope;\n" +
			"j = true || nope;\n" +
			"k = 3 != 3 || !(1 <= 0);\n");
		Assert.Equal(7.0, Num(c, "a"));
		Assert.Equal(5.0, Num(c, "b"));
		Assert.Equal(-4.0, Num(c, "c"));
		Assert.Equal(3.5, Num(c, "d"));
		Assert.Equal(9.0, Num(c, "e"));
		Assert.False(Bool(c, "f"));
		Assert.True(Bool(c, "g"));
		Assert.True(Bool(c, "h"));
		Assert.False(Bool(c, "i"));
		Assert.True(Bool(c, "j"));
		Assert.True(Bool(c, "k"));

		// store changes its parameter x, but the global x stays 5 while total becomes 10. The
		// top-level return stops the script, so "r = 0" never runs.
		Run(c,
			"function fact(n)\n{\n\tif (n <= 1)\n\t{\n\t\treturn 1;\n\t}\n\treturn n * fact(n - 1);\n}\n" +
			"function sign(v)\n{\n\tif (v < 0)\n\t{\n\t\treturn -1;\n\t}\n\telse\n\t{\n\t\tif (v == 0)\n\t\t{\n\t\t\treturn 0;\n\t\t}\n\t}\n\treturn 1;\n}\n" +
			"function store(x)\n{\n\ttotal = x * 2;\n\tx = 0;\n}\n" +
			"x = 5;\nr = fact(x);\ns1 = sign(-3);\ns2 = sign(0);\ns3 = sign(9);\nstore(x);\n" +
			"return 0;\nr = 0;\n");
		Assert.Equal(120.0, Num(c, "r"));
		Assert.Equal(-1.0, Num(c, "s1"));
		Assert.Equal(0.0, Num(c, "s2"));
		Assert.Equal(1.0, Num(c, "s3"));
		Assert.Equal(10.0, Num(c, "total"));
		Assert.Equal(5.0, Num(c, "x"));
		// Parameters do not leak into the globals.
		Assert.Throws<EcoException>(() => c.Get("n"));
	}

	[Fact]
	public void EcoErrorsCarryLines()
	{
		JScenario s = TestScene.LoadSample(true);
		EcoContext c = s.context;
		Assert.Equal("line 3: unknown name 'nope'", RunError(c, "a = 1;\n\nb = a + nope;"));
		Assert.Equal("line 1: unknown function 'g'", RunError(c, "r = g(1);"));
		// An arity error is reported at the line of the call.
		Assert.Equal("line 5: function 'f' takes 2 arguments, not 1", RunError(c, "function f(p, q)\n{\n\treturn p + q;\n}\nr = f(1);"));
		Assert.Equal("line 5: function 'h' returned no value", RunError(c, "function h()\n{\n\tz = 1;\n}\nr = h();"));
		// An error inside a function body reports the body's line (3), not the line of the call.
		Assert.Equal("line 3: unknown name 'nope'", RunError(c, "function k(v)\n{\n\treturn v + nope;\n}\nr = k(1);"));
		Assert.Equal("line 5: unknown name 'nope'", RunError(c, "if (true)\n{\n\tif (true)\n\t{\n\t\ty = nope;\n\t}\n}"));
		Assert.Equal("line 1: expected a number but found a bool", RunError(c, "b = true + 1;"));
		Assert.Equal("line 1: expected true or false but found a number", RunError(c, "if (1) { }"));
		Assert.Equal("line 1: expected true or false but found a number", RunError(c, "b = true == 1;"));
		Assert.Equal("line 1: a number has no member 'x'", RunError(c, "n = 5; m = n.x;"));

		// syntax errors
		Assert.Equal("line 1: unexpected character '#'", RunError(c, "a = 1 # 2;"));
		// A missing ';' is reported at the line of the token found in its place.
		Assert.Equal("line 2: expected ';' but found 'b'", RunError(c, "a = 1\nb = 2;"));
		Assert.Equal("line 2: expected '}' but found end of script", RunError(c, "if (true) {\n a = 1;"));
		Assert.Equal("line 1: expected a name but found '{'", RunError(c, "function f( { }"));
		Assert.Equal("line 1: bad number '1.2.3'", RunError(c, "a = 1.2.3;"));
		// Because of the syntax error, the earlier function definition is never registered.
		Assert.Equal("line 2: expected a value but found ';'", RunError(c, "function later() { return 1; }\nx = ;"));
		Assert.False(c.functions.ContainsKey("later"));
	}

	[Fact]
	public void EcoTileMembersClamp()
	{
		JScenario s = TestScene.LoadSample(true);
		EcoContext c = s.context;
		// The tile value enters the globals through a function argument.
		Run(c, "function keep(t)\n{\n\ttegel = t;\n}");
		c.functions["keep"].Execute(c, new EcoValue[] { new EcoTileVar(c, 50, 70, "tegel") });

		// Tile writes are clamped to 0..255, and parameter names match without regard to case.
		Run(c, "tegel.GrondWaterHoog = 300;\na = tegel.GrondWaterHoog;");
		Assert.Equal(255.0, Num(c, "a"));
		Assert.Equal(255, s.data.GetData(EParamTypes.GrondWaterHoog, 50, 70));
		Run(c, "tegel.grondwaterhoog = 0 - 5;");
		Assert.Equal(0, s.data.GetData(EParamTypes.GrondWaterHoog, 50, 70));
		// 7.6 is stored as 8, so reading it back gives 8 + 1 = 9.
		Run(c, "tegel.KWELDRUK = 7.6;\nb = tegel.kwelDruk + 1;");
		Assert.Equal(8, s.data.GetData(EParamTypes.KwelDruk, 50, 70));
		Assert.Equal(9.0, Num(c, "b"));
		// Names that are not tile parameters fail both on write and on read.
		Assert.Equal("line 1: tile tegel has no parameter 'Hoogte'", RunError(c, "tegel.Hoogte = 1;"));
		Assert.Equal("line 1: tile tegel has no parameter 'UNDEFINED'", RunError(c, "x = tegel.UNDEFINED;"));
		Assert.Equal("line 1: expected a number but found a tile", RunError(c, "x = tegel + 1;"));
	}

	// Script globals, counters and disabled rules go through the savegame.
	[Fact]
	public void EcoGlobalsSurviveSaveGame()
	{
		JScenario s = TestScene.LoadSample(true);
		// Globals of three kinds, number, bool and tile, are saved, together with a counter and a
		// disabled rule.
		Run(s.context, "function keep(t)\n{\n\ttegel = t;\n}\nteller = 3;\nklaar = true;\nhalf = 0.5;");
		// The tile is created with the name "x" but stored in the global tegel.
		s.context.functions["keep"].Execute(s.context, new EcoValue[] { new EcoTileVar(s.context, 50, 70, "x") });
		s.oldContext.SetValue("bezoeken", 4);
		s.gameRules[0].Disable();
		string folder = TestScene.TempFolder();
		// Progress and terrain data go to the same folder, and JScenarioProgress.Load rebuilds the
		// scenario from it.
		s.progress.Save(folder);
		s.data.Save(folder, false);

		JScenario loaded = JScenarioProgress.Load(folder, false).scenario;
		EcoContext c = loaded.context;
		Assert.Equal(3.0, Num(c, "teller"));
		Assert.True(Bool(c, "klaar"));
		Assert.Equal(0.5, Num(c, "half"));
		Assert.Equal(5L, Eval(loaded, "bezoeken+1"));
		Assert.Equal(61441L, Eval(loaded, "LASTMEASURE"));
		Assert.True(loaded.gameRules[0].disabled);
		// After loading, the tile global still refers to (50,70) on the loaded terrain.
		Run(c, "tegel.GrondWaterHoog = 77;");
		Assert.Equal(77, loaded.data.GetData(EParamTypes.GrondWaterHoog, 50, 70));

		// LoadVar reads one variable element and rejects a kind it does not know.
		XmlTextReader reader = new XmlTextReader(new StringReader("<variable name=\"q\" kind=\"text\" value=\"1\"/>"));
		reader.Read();
		Assert.Equal("variable 'q' has an unknown kind", Assert.Throws<EcoException>(() => c.LoadVar(reader)).Message);
	}
}
