using System.Collections.Generic;
using System.Xml;

/// <summary>
/// A point where research is done, with its measurements.
/// </summary>
public class JResearchPoint
{
	private const string XML_ELEMENT = "researchpoint";

	/// <summary>
	/// The position in tiles.
	/// </summary>
	public int x;
	public int y;

	public List<Measurement> measurements = new List<Measurement>();

	/// <summary>
	/// Writes a researchpoint element with one measurement element per measurement; a message is
	/// written as the text of a msg child, so its line breaks are kept.
	/// </summary>
	public void SaveToXml(XmlTextWriter writer)
	{
		writer.WriteStartElement(XML_ELEMENT);
		writer.WriteAttributeString("x", x.ToString());
		writer.WriteAttributeString("y", y.ToString());

		foreach (Measurement measurement in measurements)
		{
			writer.WriteStartElement("measurement");
			writer.WriteAttributeString("research", measurement.researchType.ToString());
			writer.WriteAttributeString("year", measurement.year.ToString());
			if (measurement.msg != null)
				writer.WriteElementString("msg", measurement.msg);
			writer.WriteEndElement();
		}

		writer.WriteEndElement();
	}

	public static JResearchPoint LoadFromXml(XmlTextReader reader)
	{
		JResearchPoint point = new JResearchPoint();
		point.x = int.Parse(reader.GetAttribute("x"));
		point.y = int.Parse(reader.GetAttribute("y"));

		if (reader.IsEmptyElement)
			return point;

		Measurement measurement = null;
		while (reader.Read())
		{
			XmlNodeType nType = reader.NodeType;
			if (nType == XmlNodeType.Element && reader.Name.ToLower() == "measurement")
			{
				measurement = new Measurement();
				measurement.researchType = EnumExtensions.GetResearchType(reader.GetAttribute("research"));
				measurement.year = int.Parse(reader.GetAttribute("year"));
				point.measurements.Add(measurement);
			}
			else if (nType == XmlNodeType.Element && reader.Name.ToLower() == "msg")
			{
				// ReadString stops on the msg end tag; an empty msg element has none.
				measurement.msg = reader.IsEmptyElement ? string.Empty : reader.ReadString();
			}
			else if (nType == XmlNodeType.EndElement && reader.Name.ToLower() == XML_ELEMENT)
			{
				break;
			}
		}
		return point;
	}

	public class Measurement
	{
		public EResearchTypes researchType;
		public int year;

		/// <summary>
		/// The result; null until measured.
		/// </summary>
		public string msg;
	}
}
