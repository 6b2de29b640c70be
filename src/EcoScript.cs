/*
 * Turns script text into an EcoBlock in two passes. Tokenize first builds the whole token list,
 * ending in an End token. A recursive-descent parser then walks that list through the shared pos
 * with Peek, Next, Accept and Expect. Each ParseBlock call resets tokens, pos and defined, so one
 * instance parses one script at a time. Binary expressions are parsed level by level from the
 * levels table, and function definitions are gathered in defined and given to the context only
 * after the whole script has parsed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Parses script text into an EcoBlock.
/// </summary>
public class EcoScript
{
	enum TokenKind { Name, Keyword, Number, Symbol, End }

	class Token
	{
		public TokenKind kind;
		public string text;
		public int line;
	}

	/// <summary>
	/// Words in this list become Keyword tokens, which ExpectName refuses, so none of them can name
	/// a variable or a function.
	/// </summary>
	static readonly string[] keywords = { "function", "if", "else", "return", "true", "false" };
	/// <summary>
	/// These are tried before the single characters, so "&lt;=" becomes one token rather than
	/// "&lt;" followed by "=".
	/// </summary>
	static readonly string[] twoCharSymbols = { "<=", ">=", "==", "!=", "&&", "||" };
	const string oneCharSymbols = "(){},;=.+-*/<>!";

	/// <summary>
	/// The binary operators, loosest first.
	/// </summary>
	static readonly string[][] levels =
	{
		new string[] { "||" },
		new string[] { "&&" },
		new string[] { "==", "!=" },
		new string[] { "<", "<=", ">", ">=" },
		new string[] { "+", "-" },
		new string[] { "*", "/" }
	};

	List<Token> tokens;
	int pos;
	List<EcoBaseFunction> defined;

	public EcoScript()
	{
	}

	/// <summary>
	/// Parses the whole script, or throws EcoException with the line of the error. The functions it
	/// defines are registered in context.functions.
	/// </summary>
	public EcoBlock ParseBlock(EcoContext context, string script)
	{
		tokens = Tokenize(script);
		pos = 0;
		defined = new List<EcoBaseFunction>();
		EcoBlock block = ParseStatements(false);
		// Registration comes after a full parse, so a syntax error leaves context.functions
		// untouched. A definition overwrites any function of the same name, including one already
		// in the context or defined earlier in the script.
		foreach (EcoBaseFunction function in defined)
		{
			context.functions[function.Name] = function;
		}
		return block;
	}

	static List<Token> Tokenize(string script)
	{
		List<Token> result = new List<Token>();
		// Lines are counted at '\n' only; the '\r' of a "\r\n" is skipped as white space.
		int line = 1;
		int i = 0;
		while (i < script.Length)
		{
			char c = script[i];
			int start = i;
			TokenKind kind;
			if (c == '\n')
			{
				line++;
				i++;
				continue;
			}
			if (char.IsWhiteSpace(c))
			{
				i++;
				continue;
			}
			if (c == '/' && i + 1 < script.Length && script[i + 1] == '/')
			{
				while (i < script.Length && script[i] != '\n')
				{
					i++;
				}
				// The newline is left for the next pass, so the line count stays right after a
				// comment.
				continue;
			}
			if (char.IsLetter(c) || c == '_')
			{
				while (i < script.Length && (char.IsLetterOrDigit(script[i]) || script[i] == '_'))
				{
					i++;
				}
				kind = Array.IndexOf(keywords, script.Substring(start, i - start)) >= 0 ? TokenKind.Keyword : TokenKind.Name;
			}
			else if (char.IsDigit(c))
			{
				// Dots are taken without limit, so "1.2.3" becomes one token that ParsePrimary
				// rejects as a bad number. "12ab" gives the number 12 followed by the name ab.
				while (i < script.Length && (char.IsDigit(script[i]) || script[i] == '.'))
				{
					i++;
				}
				kind = TokenKind.Number;
			}
			else if (i + 1 < script.Length && Array.IndexOf(twoCharSymbols, script.Substring(i, 2)) >= 0)
			{
				i += 2;
				kind = TokenKind.Symbol;
			}
			else if (oneCharSymbols.IndexOf(c) >= 0)
			{
				i++;
				kind = TokenKind.Symbol;
			}
			else
			{
				throw new EcoException(line, "unexpected character '" + c + "'");
			}
			result.Add(new Token { kind = kind, text = script.Substring(start, i - start), line = line });
		}
		result.Add(new Token { kind = TokenKind.End, text = "end of script", line = line });
		return result;
	}

	Token Peek()
	{
		return tokens[pos];
	}

	Token Next()
	{
		Token token = tokens[pos];
		if (token.kind != TokenKind.End)
		{
			pos++;
		}
		return token;
	}

	/// <summary>
	/// Skips the next token if it is the symbol or keyword text.
	/// </summary>
	bool Accept(string text)
	{
		Token token = Peek();
		if ((token.kind == TokenKind.Symbol || token.kind == TokenKind.Keyword) && token.text == text)
		{
			pos++;
			return true;
		}
		return false;
	}

	void Expect(string text)
	{
		if (!Accept(text))
		{
			throw Unexpected("'" + text + "'");
		}
	}

	string ExpectName()
	{
		if (Peek().kind != TokenKind.Name)
		{
			throw Unexpected("a name");
		}
		return Next().text;
	}

	EcoException Unexpected(string expected)
	{
		Token token = Peek();
		string found = token.kind == TokenKind.End ? token.text : "'" + token.text + "'";
		return new EcoException(token.line, "expected " + expected + " but found " + found);
	}

	/// <summary>
	/// Statements up to the end of the script, or inside braces up to and including the '}'.
	/// </summary>
	EcoBlock ParseStatements(bool inBraces)
	{
		List<EcoBlock.Statement> statements = new List<EcoBlock.Statement>();
		while (!(inBraces ? Accept("}") : Peek().kind == TokenKind.End))
		{
			if (Peek().kind == TokenKind.End)
			{
				// Running out of tokens inside braces reports a missing '}' at the last line.
				throw Unexpected("'}'");
			}
			EcoBlock.Statement statement = ParseStatement();
			if (statement != null)
			{
				statements.Add(statement);
			}
		}
		return new EcoBlock(statements);
	}

	/// <summary>
	/// One statement; null for a function definition, which only registers the function.
	/// </summary>
	EcoBlock.Statement ParseStatement()
	{
		// The line is taken before any token is consumed, so the statement reports the line where
		// it starts.
		int line = Peek().line;
		// A definition may sit in any block, even an if body, and ParseBlock still registers it
		// whether or not that branch ever runs.
		if (Accept("function"))
		{
			string name = ExpectName();
			List<string> parameters = new List<string>();
			Expect("(");
			if (!Accept(")"))
			{
				do
				{
					parameters.Add(ExpectName());
				}
				while (Accept(","));
				Expect(")");
			}
			Expect("{");
			defined.Add(new EcoBaseFunction(name, parameters.ToArray(), ParseStatements(true)));
			return null;
		}
		if (Accept("if"))
		{
			EcoBlock.If statement = new EcoBlock.If { line = line };
			Expect("(");
			statement.condition = ParseExpression(0);
			Expect(")");
			Expect("{");
			statement.then = ParseStatements(true);
			if (Accept("else"))
			{
				// else must be followed by '{', so "else if" is rejected.
				Expect("{");
				statement.otherwise = ParseStatements(true);
			}
			return statement;
		}
		if (Accept("return"))
		{
			EcoBlock.Return statement = new EcoBlock.Return { line = line, value = ParseExpression(0) };
			Expect(";");
			return statement;
		}
		// A statement that starts with a name is a call when '(' follows and an assignment
		// otherwise; any other kind of expression statement is an error.
		string target = ExpectName();
		if (Accept("("))
		{
			EcoBlock.CallStatement call = new EcoBlock.CallStatement { line = line, call = ParseCall(target) };
			Expect(";");
			return call;
		}
		EcoBlock.Assign assign = new EcoBlock.Assign { line = line, name = target };
		if (Accept("."))
		{
			assign.member = ExpectName();
		}
		Expect("=");
		assign.value = ParseExpression(0);
		Expect(";");
		return assign;
	}

	/// <summary>
	/// The arguments of a call to name, after its '('.
	/// </summary>
	EcoBlock.Call ParseCall(string name)
	{
		EcoBlock.Call call = new EcoBlock.Call { name = name };
		if (!Accept(")"))
		{
			do
			{
				call.args.Add(ParseExpression(0));
			}
			while (Accept(","));
			Expect(")");
		}
		return call;
	}

	EcoBlock.Expression ParseExpression(int level)
	{
		if (level == levels.Length)
		{
			return ParseUnary();
		}
		// Each level parses its operands one level tighter and then loops, which makes operators
		// left-associative. So "1 - 2 - 3" is (1 - 2) - 3 = -4, and in "1 + 2 * 3" the '+' level
		// reads 2 * 3 as its right operand.
		EcoBlock.Expression left = ParseExpression(level + 1);
		while (Peek().kind == TokenKind.Symbol && Array.IndexOf(levels[level], Peek().text) >= 0)
		{
			string op = Next().text;
			left = new EcoBlock.Binary { op = op, left = left, right = ParseExpression(level + 1) };
		}
		return left;
	}

	EcoBlock.Expression ParseUnary()
	{
		// Prefix operators bind tighter than any binary one, so "-2 * 3" is (-2) * 3 and "!a && b"
		// is (!a) && b.
		if (Accept("-"))
		{
			return new EcoBlock.Unary { op = "-", operand = ParseUnary() };
		}
		if (Accept("!"))
		{
			return new EcoBlock.Unary { op = "!", operand = ParseUnary() };
		}
		return ParsePrimary();
	}

	EcoBlock.Expression ParsePrimary()
	{
		Token token = Peek();
		if (token.kind == TokenKind.Number)
		{
			double v;
			// Only a decimal point is allowed here: there is no sign, which Unary handles, and no
			// exponent. Invariant culture keeps '.' as the separator under any locale.
			if (!double.TryParse(token.text, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out v))
			{
				throw new EcoException(token.line, "bad number '" + token.text + "'");
			}
			pos++;
			return new EcoBlock.Constant { value = new EcoNumberValue(v) };
		}
		if (Accept("true"))
		{
			return new EcoBlock.Constant { value = EcoBoolValue.Cast(true) };
		}
		if (Accept("false"))
		{
			return new EcoBlock.Constant { value = EcoBoolValue.Cast(false) };
		}
		if (Accept("("))
		{
			EcoBlock.Expression inner = ParseExpression(0);
			Expect(")");
			return inner;
		}
		if (token.kind == TokenKind.Name)
		{
			string name = Next().text;
			if (Accept("("))
			{
				return ParseCall(name);
			}
			EcoBlock.Variable variable = new EcoBlock.Variable { name = name };
			if (Accept("."))
			{
				variable.member = ExpectName();
			}
			return variable;
		}
		throw Unexpected("a value");
	}
}
