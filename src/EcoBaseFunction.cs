/// <summary>
/// A function defined in a script.
/// </summary>
public class EcoBaseFunction
{
	readonly string name;
	readonly string[] parameters;
	readonly EcoBlock body;

	internal EcoBaseFunction(string name, string[] parameters, EcoBlock body)
	{
		this.name = name;
		this.parameters = parameters;
		this.body = body;
	}

	internal string Name
	{
		get { return name; }
	}

	/// <summary>
	/// Runs the body in a new frame holding the parameters. Returns the value of its return
	/// statement, or null when it has none.
	/// </summary>
	public EcoValue Execute(EcoContext context, EcoValue[] args)
	{
		if (args.Length != parameters.Length)
		{
			throw new EcoException("function '" + name + "' takes " + parameters.Length + " arguments, not " + args.Length);
		}
		context.Push();
		try
		{
			for (int i = 0; i < parameters.Length; i++)
			{
				context.Set(parameters[i], args[i]);
			}
			EcoValue result;
			body.Run(context, out result);
			return result;
		}
		finally
		{
			context.Pop();
		}
	}
}
