using System;

/// <summary>
/// An error in a script: a syntax error while parsing or a failure while running.
/// </summary>
public class EcoException : Exception
{
	/// <summary>
	/// The script line the error belongs to, 0 while not yet known.
	/// </summary>
	internal readonly int line;

	public EcoException(string message) : base(message)
	{
	}

	public EcoException(int line, string message) : base("line " + line + ": " + message)
	{
		this.line = line;
	}
}
