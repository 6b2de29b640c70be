/*
 * Script number held as a double; ToString prints it round-trip in invariant culture, as 0.5 under
 * any locale.
 */
using System.Globalization;

public class EcoNumberValue : EcoValue
{
	public double v;

	public EcoNumberValue(long v)
	{
		this.v = v;
	}

	internal EcoNumberValue(double v)
	{
		this.v = v;
	}

	internal override string Kind
	{
		get { return "number"; }
	}

	internal override double AsNumber()
	{
		return v;
	}

	public override string ToString()
	{
		return v.ToString("R", CultureInfo.InvariantCulture);
	}
}
