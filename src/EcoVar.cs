/// <summary>
/// A script variable; assigning to it replaces its value.
/// </summary>
public class EcoVar
{
	public EcoValue value;

	public EcoVar(EcoValue value)
	{
		this.value = value;
	}
}
