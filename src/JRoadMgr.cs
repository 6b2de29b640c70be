using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using UnityEngine;

/// <summary>
/// The roads of a terrain, each a list of points in tile units: x and z are the tile position, y
/// the height. They are kept in roads.xml.
/// </summary>
public class JRoadMgr
{
	private List<Vector3[]> roads = new List<Vector3[]>();

	public JRoadMgr(JScenario scenario)
	{
	}

	/// <summary>
	/// Reads the scenario's roads.xml; without one there are no roads.
	/// </summary>
	public void Load(JScenario scenario)
	{
		roads = new List<Vector3[]>();

		string file = scenario.scenarioPath + "roads.xml";
		if (!File.Exists(file))
			return;

		XmlTextReader reader = new XmlTextReader(new StreamReader(file));
		reader.XmlResolver = null;
		try
		{
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element && reader.Name.ToLower() == "road")
					roads.Add(JUtil.StrToV3A(reader.GetAttribute("points")));
			}
		}
		finally
		{
			reader.Close();
		}
	}

	/// <summary>
	/// Writes roads.xml into the folder path.
	/// </summary>
	public void Save(string path)
	{
		XmlTextWriter writer = new XmlTextWriter(path + Path.DirectorySeparatorChar + "roads.xml", Encoding.UTF8);

		writer.WriteStartDocument(true);
		writer.WriteStartElement("roads");
		foreach (Vector3[] road in roads)
		{
			writer.WriteStartElement("road");
			writer.WriteAttributeString("points", JUtil.V3AToStr(road));
			writer.WriteEndElement();
		}
		writer.WriteEndElement();
		writer.WriteEndDocument();

		writer.Close();
	}

	/// <summary>
	/// Moves every point by (-offsetX, -offsetY) tiles and drops the roads that then leave the
	/// width by height area.
	/// </summary>
	public void MoveRoads(int offsetX, int offsetY, int width, int height)
	{
		List<Vector3[]> kept = new List<Vector3[]>();
		foreach (Vector3[] road in roads)
		{
			bool inside = true;
			for (int i = 0; i < road.Length; i++)
			{
				road[i].x -= offsetX;
				road[i].z -= offsetY;
				if (road[i].x < 0 || road[i].z < 0 || road[i].x > width || road[i].z > height)
					inside = false;
			}
			if (inside)
				kept.Add(road);
		}
		roads = kept;
	}
}
