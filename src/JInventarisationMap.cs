/*
 * Keeps a per-terrain-cell grid of JAreaMapCell16 entries, indexed [y, x] with cHeight rows and
 * cWidth columns. The grid can be created empty, cloned, copied into another map of the same
 * class, and written to or read from an XML element of cell children.
 */
using System.Xml;

public class JInventarisationMap : JAreaMap
{
	public const string XML_ELEMENT = "inventarisation";

	// private constructor
	JInventarisationMap()
	{}

	public JInventarisationMap(JScenario scenario)
	{
		int rows = scenario.data.cHeight;
		int cols = scenario.data.cWidth;
		
		maps = new JAreaMapCell16[rows, cols];
		
		for(int y = 0; y < rows; ++y)
			for(int x = 0; x < cols; x++)
			maps[y, x] = new JAreaMapCell16(x, y);
	}
	
	public JInventarisationMap(JInventarisationMap copyFrom)
	{
		maps = copyFrom.CloneMap();
	}

	public override JAreaMap Clone()
	{
		return new JInventarisationMap() {maps = CloneMap()};
	}

	public static JInventarisationMap LoadFromXml(JScenario scenario, XmlTextReader reader)
	{
		string elementName = reader.Name.ToLower();
		
		// The reader must sit on the map's start element: its name marks where reading stops, and
		// each cell is placed by its own cx and cy.
		JInventarisationMap inv = new JInventarisationMap();
		int rows = scenario.data.cHeight;
		int cols = scenario.data.cWidth;
		
		inv.maps = new JAreaMapCell[rows, cols];

		if (!reader.IsEmptyElement)
			while (reader.Read())
		{
			XmlNodeType nType = reader.NodeType;
			if (nType == XmlNodeType.Element)
			{
				if (reader.Name.ToLower() == "cell")
				{
					JAreaMapCell cell = JAreaMapCell.LoadFromXML(reader);
					inv.maps[cell.cy, cell.cx] = cell;
				}
			}
			else if (nType == XmlNodeType.EndElement && reader.Name.ToLower() == elementName)
				break;
		}

		// Cells absent from the XML are filled with empty cells, so every slot is non-null
		// afterwards.
		for(int y = 0; y < rows; ++y)
			for(int x = 0; x < cols; x++)
				if(inv.maps[y, x] == null)
					inv.maps[y, x] = new JAreaMapCell16(x, y);
		
		return inv;
	}

	public override void SaveToXml(XmlTextWriter writer)
	{
		writer.WriteStartElement(XML_ELEMENT);

		foreach (JAreaMapCell cell in maps)
		{
			cell.SaveToXml(writer);
		}
		
		writer.WriteEndElement();
	}

	public override void CopyInto(JAreaMap targetMap, bool onlyCopyChangedCells)
	{
		// Copying is allowed only into another JInventarisationMap; any other map type throws.
		if (!(targetMap is JInventarisationMap))
			throw new System.Exception("targetMap is not a JResearchMap but a " + targetMap.GetType().ToString());

		JInventarisationMap target = (JInventarisationMap)targetMap;
		base.CopyInto(target, onlyCopyChangedCells);
	}
}
