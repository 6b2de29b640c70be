using System.IO;

/// <summary>
/// Settings of the game.
/// </summary>
public static class JConfig
{
	/// <summary>
	/// Written at the head of terrain.dat and of every cell file; a file with another version is
	/// not loaded.
	/// </summary>
	public const long FILE_VERSION = 1;

	/// <summary>
	/// Whether the editor loads and saves the tile thumbnails in icons.dat.
	/// </summary>
	public static bool LOAD_THUMBNAILS = false;

	/// <summary>
	/// Set by the editor to place and move single houses.
	/// </summary>
	public static bool editHouses = false;

	/// <summary>
	/// The folder that holds the scenarios, one subfolder each. Ends with a separator.
	/// </summary>
	public static string scenariosPath = "scenarios" + Path.DirectorySeparatorChar;

	public static EParamTypes GetParamType(string name)
	{
		return EnumExtensions.GetParamType(name);
	}
}
