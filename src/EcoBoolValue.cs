/// <summary>
/// Script truth value; Cast returns a new instance each time, so two equal values are distinct
/// objects.
/// </summary>
public class EcoBoolValue : EcoValue
{
	public bool v;

	public static EcoBoolValue Cast(bool b)
	{
		EcoBoolValue value = new EcoBoolValue();
		value.v = b;
		return value;
	}

	internal override string Kind
	{
		get { return "bool"; }
	}

	internal override bool AsBool()
	{
		return v;
	}

	public override string ToString()
	{
		return v ? "true" : "false";
	}
}
