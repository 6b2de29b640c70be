using System;

/// <summary>
/// A tile of the scenario's terrain. Its members are the parameters (EParamTypes names, any case),
/// read as numbers and written clamped to 0..255.
/// </summary>
public class EcoTileVar : EcoValue
{
	readonly EcoContext context;
	readonly int x;
	readonly int y;
	readonly string name;

	public EcoTileVar(EcoContext context, int x, int y, string name)
	{
		this.context = context;
		this.x = x;
		this.y = y;
		this.name = name;
	}

	internal override string Kind
	{
		get { return "tile"; }
	}

	EParamTypes Param(string member)
	{
		EParamTypes param;
		if (!Enum.TryParse(member, true, out param) || param == EParamTypes.UNDEFINED)
		{
			throw new EcoException("tile " + name + " has no parameter '" + member + "'");
		}
		return param;
	}

	internal override EcoValue GetMember(string member)
	{
		return new EcoNumberValue((long)context.scenario.data.GetData(Param(member), x, y));
	}

	internal override void SetMember(string member, EcoValue value)
	{
		EParamTypes param = Param(member);
		double v = Math.Round(Math.Max(0.0, Math.Min(255.0, value.AsNumber())));
		context.scenario.data.SetData(param, x, y, (byte)v);
	}

	/// <summary>
	/// "x,y", as the savegame stores it.
	/// </summary>
	public override string ToString()
	{
		return x + "," + y;
	}
}
