/*
 * Converts Vector3 values, Vector3 arrays and byte arrays to and from text, using commas between a
 * vector's components and pipes between array items. It also draws random ints, floats and colours
 * between bounds from a System.Random the caller supplies. Vector text is written and read with
 * the invariant culture, so it keeps the same form under any locale.
 */
using System.Globalization;

public static class JUtil  {

	/// <summary>
	/// Converts a Vector3 to a comma-delimted string
	/// </summary>
	public static string				V3ToStr( UnityEngine.Vector3 v )
	{
		return v.x.ToString(CultureInfo.InvariantCulture) + "," + v.y.ToString(CultureInfo.InvariantCulture) + "," + v.z.ToString(CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Converts a comma-delimited string to a point Vector3
	/// </summary>
	public static UnityEngine.Vector3	StrToV3( string s )
	{
		UnityEngine.Vector3 result = new UnityEngine.Vector3();
		
		string[] coords = s.Split(',');
		
		// Throws if there are fewer than three comma-separated parts; any parts after the third
		// are ignored.
		result.x = float.Parse( coords[0], CultureInfo.InvariantCulture );
		result.y = float.Parse( coords[1], CultureInfo.InvariantCulture );
		result.z = float.Parse( coords[2], CultureInfo.InvariantCulture );
		
		return result;
	}
	
	/// <summary>
	/// Converts a pipe-delimited string of comma-delimited points to an array of Vector3
	/// </summary>
	public static UnityEngine.Vector3[]	StrToV3A( string s )
	{
		// An empty string splits into one empty part, which StrToV3 then fails to parse.
		string[] points = s.Split('|');
		
		UnityEngine.Vector3[] result = new UnityEngine.Vector3[ points.Length ];
		
		for( int i=0; i < points.Length; i++ )
		{
			result[i] = StrToV3(points[i]);
		}
		
		return result;
	}
	
	public static string V3AToStr( UnityEngine.Vector3[] a )
	{
		string result = string.Empty;
		
		foreach( UnityEngine.Vector3 v in a )
		{
			if( result != string.Empty )
				result += '|';
			result += V3ToStr( v );
		}
		
		return result;
	}
	
	
	
	
	public static string	BAToStr( byte[] a )
	{
		string result = string.Empty;
		
		foreach( byte b in a )
		{
			if( result != string.Empty)
				result += '|';
			result += b.ToString();
		}
		
		return result;
	}
	
	
	public static byte[] StrToBA( string s )
	{
		string[] strA = s.Split('|');
		
		byte[] result = new byte[ strA.Length ];
		
		for( int i=0; i < strA.Length; i++ )
		{
			// The int is cut to its low eight bits, so "300" becomes 44.
			result[i] = (byte)int.Parse( strA[i] );
		}
		
		return result;
	}	
	
	
	public static int	RndRange( ref System.Random rnd, int min, int max )
	{
		int mod = max - min;
		
		int val = rnd.Next();
		
		// With min 2 and max 5, mod is 3, so a draw of 10 gives 10 % 3 + 2 = 3. Results fall in
		// [min, max).
		return (val % mod) + min;
	}
	
	public static float	RndRange( ref System.Random rnd, float min, float max )
	{
		// NextDouble lies in [0, 1), so the result runs from min toward max.
		return min + (max - min) * (float)rnd.NextDouble();
	}
	
	public static UnityEngine.Color	RndRange( ref System.Random rnd, UnityEngine.Color min, UnityEngine.Color max )
	{
		return UnityEngine.Color.Lerp( min, max, (float)rnd.NextDouble() );
	}
	
}
