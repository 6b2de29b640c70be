using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

public class JResearchPoint
{
	public int x;
	public int y;
	public List<Measurement> measurements;
	public void SaveToXml(XmlTextWriter writer) { throw new NotImplementedException(); }
	public static JResearchPoint LoadFromXml(XmlTextReader reader) { throw new NotImplementedException(); }

	public class Measurement
	{
		public EResearchTypes researchType;
		public int year;
		public string msg;
	}
}
