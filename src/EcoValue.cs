/// <summary>
/// A value in a script: a number, a truth value or a terrain tile.
/// </summary>
public abstract class EcoValue
{
	/// <summary>
	/// What the value is, in messages and in the savegame: "number", "bool" or "tile".
	/// </summary>
	internal abstract string Kind { get; }

	internal virtual double AsNumber()
	{
		throw new EcoException("expected a number but found a " + Kind);
	}

	internal virtual bool AsBool()
	{
		throw new EcoException("expected true or false but found a " + Kind);
	}

	internal virtual EcoValue GetMember(string member)
	{
		throw new EcoException("a " + Kind + " has no member '" + member + "'");
	}

	internal virtual void SetMember(string member, EcoValue value)
	{
		throw new EcoException("a " + Kind + " has no member '" + member + "'");
	}
}
