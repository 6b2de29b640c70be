/*
 * Keeps a grid of JAreaMapCell16 entries per terrain cell, tagged with a research type and year
 * that are saved as attributes and must match for CopyInto. ProductOfTargetMap builds a new map
 * with the same type and year that holds only the sub-cell values lying inside a target area.
 */
using System.Xml;

public class JInventarisationResultMap : JAreaMap
{
	public const string XML_ELEMENT = "inventarisationresult";

	public readonly EResearchTypes researchType;
	public readonly int year;
	
	/// <summary>
	/// Leaves maps unset; Clone and LoadFromXml assign it right after.
	/// </summary>
	JInventarisationResultMap(EResearchTypes research, int year)
	{
		researchType = research;
		this.year = year;
	}

	public JInventarisationResultMap(JScenario scenario, EResearchTypes research, int year)
	{
		researchType = research;
		this.year = year;

		int rows = scenario.data.cHeight;
		int cols = scenario.data.cWidth;
		
		maps = new JAreaMapCell16[rows, cols];

		for(int y = 0; y < rows; ++y)
			for(int x = 0; x < cols; x++)
			maps[y, x] = new JAreaMapCell16(x, y);
	}

	public JInventarisationResultMap(JInventarisationResultMap copyFrom)
	{
		researchType = copyFrom.researchType;
		year = copyFrom.year;
		maps = copyFrom.CloneMap();
	}
	
	public override JAreaMap Clone()
	{
		return new JInventarisationResultMap(researchType, year) {maps = CloneMap()};
	}

	/// <summary>
	/// Cells that have no target map stay empty in the result.
	/// </summary>
	public JInventarisationResultMap ProductOfTargetMap(JScenario scenario, int targetId)
	{
		JInventarisationResultMap result = new JInventarisationResultMap(scenario, researchType, year);

		JTerrainData data = scenario.data;
		int rows = data.cHeight;
		int cols = data.cWidth;

		for (int y = 0; y < rows; ++y)
		{
			for (int x = 0; x < cols; x++)
			{
				JCellData cell = data.GetCell(x, y);
				byte[] targetMap = cell.GetTargetMap(targetId);
				JAreaMapCell16 orgResearch = maps[y, x] as JAreaMapCell16;
				JAreaMapCell16 newResearch = result.maps[y, x] as JAreaMapCell16;
				
				if (targetMap != null)
				{
					// Each target map packs 64 by 64 sub-cells at one bit each, 8 per byte, lowest
					// bit first, with row i and column b. Because bit starts at 128, the first
					// step loads byte 0 and tests bit 1. Sub-cell b 8, i 0 is bit 1 of byte 1, and
					// the 4096 bits use 512 bytes.
					int pos = 0;
					int bit = 128;
					int check = 0;
					
					for (int i = 0; i < 64; ++i)
					{
						for (int b = 0; b < 64; b++)
						{
							// next byte
							if (bit == 128)
							{
								check = targetMap[pos++];
								bit = 1;
							}
							else
								bit <<= 1;
							
							if ((check & bit) != 0)
							{
								// Only selected sub-cells are copied; the rest keep the initial
								// value of a new JAreaMapCell16.
								newResearch.Set(b, i, orgResearch.Get(b, i));
							}
						}
					}
				}
			}
		}
		return result;
	}

	public static JInventarisationResultMap LoadFromXml(JScenario scenario, XmlTextReader reader)
	{
		string elementName = reader.Name.ToLower();

		// The research and year attributes must be present, as SaveToXml writes them.
		EResearchTypes research = EnumExtensions.GetResearchType(reader.GetAttribute("research"));
		int year = int.Parse(reader.GetAttribute("year"));
		
		JInventarisationResultMap inv = new JInventarisationResultMap(research, year);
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
		
		for(int y = 0; y < rows; ++y)
			for(int x = 0; x < cols; x++)
			if(inv.maps[y, x] == null)
				inv.maps[y, x] = new JAreaMapCell16(x, y);
		
		return inv;
	}
	
	public override void SaveToXml(XmlTextWriter writer)
	{
		writer.WriteStartElement(XML_ELEMENT);
		
		writer.WriteAttributeString("research", researchType.ToString());
		writer.WriteAttributeString("year", year.ToString());
		
		foreach (JAreaMapCell cell in maps)
		{
			cell.SaveToXml(writer);
		}
		
		writer.WriteEndElement();
	}
	
	public override void CopyInto(JAreaMap targetMap, bool onlyCopyChangedCells)
	{
		if (!(targetMap is JInventarisationResultMap))
			throw new System.Exception("targetMap is not a JInventarisationResultMap but a " + targetMap.GetType().ToString());
		JInventarisationResultMap target = (JInventarisationResultMap)targetMap;
		
		// Besides matching the class, the target must have the same research type and year, or
		// this throws.
		if (target.researchType != researchType || target.year != year)
			throw new System.Exception("type or year mismatch");
		


		base.CopyInto(target, onlyCopyChangedCells);
	}
}
