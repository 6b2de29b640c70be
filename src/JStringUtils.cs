using System.Globalization;
using UnityEngine;

/// <summary>
/// Conversions between values and the strings stored in xml attributes.
/// </summary>
public static class JStringUtils
{
	/// <summary>
	/// Comma-separated, e.g. [1, 4] gives "1,4" and an empty array gives "".
	/// </summary>
	public static string IAToString(int[] a)
	{
		return string.Join(",", a);
	}

	public static int[] StringToIA(string s)
	{
		if (s == "")
		{
			return new int[0];
		}
		string[] parts = s.Split(',');
		int[] a = new int[parts.Length];
		for (int i = 0; i < parts.Length; i++)
		{
			a[i] = int.Parse(parts[i]);
		}
		return a;
	}

	/// <summary>
	/// "r,g,b,a" in the invariant culture, so the separator never meets a decimal comma.
	/// </summary>
	public static string ColorToString(Color c)
	{
		return c.r.ToString(CultureInfo.InvariantCulture) + "," + c.g.ToString(CultureInfo.InvariantCulture) + ","
			+ c.b.ToString(CultureInfo.InvariantCulture) + "," + c.a.ToString(CultureInfo.InvariantCulture);
	}

	public static Color StringToColor(string s)
	{
		string[] parts = s.Split(',');
		return new Color(float.Parse(parts[0], CultureInfo.InvariantCulture), float.Parse(parts[1], CultureInfo.InvariantCulture),
			float.Parse(parts[2], CultureInfo.InvariantCulture), float.Parse(parts[3], CultureInfo.InvariantCulture));
	}
}
