/*
 * Keeps one 16-bit area cell per terrain cell for a single action group, in a grid indexed [y, x]
 * and sized from scenario.data's cell counts. LoadFromXml reads the group attribute, then the
 * <cell> children up to the end element that carries the reader's starting name. It then fills
 * every position no cell filled with an empty one. SaveToXml writes the group and every cell, and
 * CopyInto adds type and group checks before the base copy.
 */
using System;
using System.Xml;

/// <summary>
/// The measures of one action group, one 16-bit area cell per terrain cell; a tile holds the low
/// four bits of its action.
/// </summary>
public class JMeasureMap : JAreaMap
{
	private const string XML_ELEMENT = "measure";

	public EActionGroups actionGroup;

	/// <summary>
	/// This constructor leaves maps unset; Clone and LoadFromXml assign it right after.
	/// </summary>
	JMeasureMap(EActionGroups actionGroup)
	{
		this.actionGroup = actionGroup;
	}

	public JMeasureMap(JScenario scenario, EActionGroups actionGroup)
	{
		this.actionGroup = actionGroup;

		int rows = scenario.data.cHeight;
		int cols = scenario.data.cWidth;

		maps = new JAreaMapCell16[rows, cols];

		for (int y = 0; y < rows; ++y)
			for (int x = 0; x < cols; x++)
				maps[y, x] = new JAreaMapCell16(x, y);
	}

	public override JAreaMap Clone()
	{
		return new JMeasureMap(actionGroup) {maps = CloneMap()};
	}

	public static JMeasureMap LoadFromXml(JScenario scenario, XmlTextReader reader)
	{
		string elementName = reader.Name.ToLower();

		// The match ignores case; a missing or unknown group attribute makes Enum.Parse throw.
		EActionGroups group = (EActionGroups)Enum.Parse(typeof(EActionGroups), reader.GetAttribute("group"), true);

		JMeasureMap map = new JMeasureMap(group);
		int rows = scenario.data.cHeight;
		int cols = scenario.data.cWidth;

		map.maps = new JAreaMapCell[rows, cols];

		// An empty element has no end tag, so nothing more is read for it.
		if (!reader.IsEmptyElement)
			while (reader.Read())
			{
				XmlNodeType nType = reader.NodeType;
				if (nType == XmlNodeType.Element)
				{
					if (reader.Name.ToLower() == "cell")
					{
						JAreaMapCell cell = JAreaMapCell.LoadFromXML(reader);
						// Cells are placed by their own cx and cy, so a second cell for the same
						// place replaces the first.
						map.maps[cell.cy, cell.cx] = cell;
					}
				}
				else if (nType == XmlNodeType.EndElement && reader.Name.ToLower() == elementName)
					break;
			}

		for (int y = 0; y < rows; ++y)
			for (int x = 0; x < cols; x++)
				if (map.maps[y, x] == null)
					map.maps[y, x] = new JAreaMapCell16(x, y);

		return map;
	}

	public override void SaveToXml(XmlTextWriter writer)
	{
		writer.WriteStartElement(XML_ELEMENT);

		writer.WriteAttributeString("group", actionGroup.ToString());

		foreach (JAreaMapCell cell in maps)
		{
			cell.SaveToXml(writer);
		}

		writer.WriteEndElement();
	}

	public override void CopyInto(JAreaMap targetMap, bool onlyCopyChangedCells)
	{
		if (!(targetMap is JMeasureMap))
			throw new Exception("targetMap is not a JMeasureMap but a " + targetMap.GetType().ToString());
		JMeasureMap target = (JMeasureMap)targetMap;

		// Copying is only allowed between maps of the same action group.
		if (target.actionGroup != actionGroup)
			throw new Exception("action group mismatch");

		base.CopyInto(target, onlyCopyChangedCells);
	}
}
