/*
 * Holds the syntax tree that EcoScript builds and runs it against an EcoContext. A block runs its
 * statements in order, and Run returns true only when a Return statement was reached. That true,
 * with its value, climbs back through nested If blocks so the whole run stops. Expressions
 * evaluate recursively to EcoValue objects, and calls look their function up in context.functions
 * when they run. An EcoException thrown without a line number gets the line of the innermost
 * statement that was running.
 */
using System.Collections.Generic;

/// <summary>
/// A parsed list of script statements, made by EcoScript.ParseBlock.
/// </summary>
public class EcoBlock
{
	readonly List<Statement> statements;

	internal EcoBlock(List<Statement> statements)
	{
		this.statements = statements;
	}

	public void Execute(EcoContext context)
	{
		// A value from a top-level return is dropped; Execute runs the script only for its
		// effects.
		EcoValue result;
		Run(context, out result);
	}

	/// <summary>
	/// Runs the statements; returns true when a return statement ended them, its value in result.
	/// </summary>
	internal bool Run(EcoContext context, out EcoValue result)
	{
		foreach (Statement statement in statements)
		{
			try
			{
				if (statement.Run(context, out result))
				{
					return true;
				}
			}
			catch (EcoException e) when (e.line == 0)
			{
				throw new EcoException(statement.line, e.Message);
			}
		}
		result = null;
		return false;
	}

	internal abstract class Statement
	{
		public int line;

		public abstract bool Run(EcoContext context, out EcoValue result);
	}

	internal class If : Statement
	{
		public Expression condition;
		public EcoBlock then;
		public EcoBlock otherwise;

		public override bool Run(EcoContext context, out EcoValue result)
		{
			if (condition.Eval(context).AsBool())
			{
				// The branch's true and its value are passed on, so a return inside the branch
				// also ends every enclosing block.
				return then.Run(context, out result);
			}
			if (otherwise != null)
			{
				return otherwise.Run(context, out result);
			}
			result = null;
			return false;
		}
	}

	internal class Return : Statement
	{
		public Expression value;

		public override bool Run(EcoContext context, out EcoValue result)
		{
			result = value.Eval(context);
			return true;
		}
	}

	/// <summary>
	/// NAME = expr; or, with a member, NAME.MEMBER = expr;
	/// </summary>
	internal class Assign : Statement
	{
		public string name;
		public string member;
		public Expression value;

		public override bool Run(EcoContext context, out EcoValue result)
		{
			EcoValue v = value.Eval(context);
			if (member == null)
			{
				context.Assign(name, v);
			}
			else
			{
				// The member form changes the value the variable already holds instead of
				// rebinding the name.
				context.Find(name).value.SetMember(member, v);
			}
			result = null;
			return false;
		}
	}

	internal class CallStatement : Statement
	{
		public Call call;

		public override bool Run(EcoContext context, out EcoValue result)
		{
			// The result is dropped, so a function that returns no value is allowed here, unlike
			// in Eval.
			call.Invoke(context);
			result = null;
			return false;
		}
	}

	internal abstract class Expression
	{
		public abstract EcoValue Eval(EcoContext context);
	}

	internal class Constant : Expression
	{
		public EcoValue value;

		public override EcoValue Eval(EcoContext context)
		{
			return value;
		}
	}

	/// <summary>
	/// NAME, or with a member NAME.MEMBER.
	/// </summary>
	internal class Variable : Expression
	{
		public string name;
		public string member;

		public override EcoValue Eval(EcoContext context)
		{
			EcoValue v = context.Find(name).value;
			return member == null ? v : v.GetMember(member);
		}
	}

	internal class Call : Expression
	{
		public string name;
		public List<Expression> args = new List<Expression>();

		/// <summary>
		/// Calls the function; null when it returned no value.
		/// </summary>
		public EcoValue Invoke(EcoContext context)
		{
			EcoBaseFunction function;
			// The lookup happens at run time, and ParseBlock registers every definition before it
			// returns, so a call may come before its function's definition in the script.
			if (!context.functions.TryGetValue(name, out function))
			{
				throw new EcoException("unknown function '" + name + "'");
			}
			EcoValue[] values = new EcoValue[args.Count];
			// Arguments are evaluated left to right and only after the lookup, so an unknown
			// function fails before any argument runs.
			for (int i = 0; i < values.Length; i++)
			{
				values[i] = args[i].Eval(context);
			}
			return function.Execute(context, values);
		}

		public override EcoValue Eval(EcoContext context)
		{
			EcoValue v = Invoke(context);
			if (v == null)
			{
				throw new EcoException("function '" + name + "' returned no value");
			}
			return v;
		}
	}

	internal class Unary : Expression
	{
		public string op;
		public Expression operand;

		public override EcoValue Eval(EcoContext context)
		{
			EcoValue v = operand.Eval(context);
			if (op == "!")
			{
				return EcoBoolValue.Cast(!v.AsBool());
			}
			return new EcoNumberValue(-v.AsNumber());
		}
	}

	internal class Binary : Expression
	{
		public string op;
		public Expression left;
		public Expression right;

		public override EcoValue Eval(EcoContext context)
		{
			// && and || do not evaluate the right side when the left decides.
			if (op == "&&")
			{
				return EcoBoolValue.Cast(left.Eval(context).AsBool() && right.Eval(context).AsBool());
			}
			if (op == "||")
			{
				return EcoBoolValue.Cast(left.Eval(context).AsBool() || right.Eval(context).AsBool());
			}
			EcoValue l = left.Eval(context);
			EcoValue r = right.Eval(context);
			if (op == "==" || op == "!=")
			{
				// Compares numbers with numbers and truth values with truth values.
				bool equal = l is EcoBoolValue ? l.AsBool() == r.AsBool() : l.AsNumber() == r.AsNumber();
				// The left operand alone picked the comparison: truth values go through AsBool,
				// anything else through AsNumber. Comparing equal with (op == "==") turns the
				// result around for "!=".
				return EcoBoolValue.Cast(equal == (op == "=="));
			}
			double a = l.AsNumber();
			double b = r.AsNumber();
			switch (op)
			{
				case "*": return new EcoNumberValue(a * b);
				// This is double division, so 1 / 0 gives infinity and 0 / 0 gives NaN rather than
				// an error.
				case "/": return new EcoNumberValue(a / b);
				case "+": return new EcoNumberValue(a + b);
				case "-": return new EcoNumberValue(a - b);
				case "<": return EcoBoolValue.Cast(a < b);
				case "<=": return EcoBoolValue.Cast(a <= b);
				case ">": return EcoBoolValue.Cast(a > b);
				default: return EcoBoolValue.Cast(a >= b);
			}
		}
	}
}
