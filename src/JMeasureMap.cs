using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

public class JMeasureMap : JAreaMap
{
	public EActionGroups actionGroup;
	public JMeasureMap(JScenario scenario, EActionGroups actionGroup) { throw new NotImplementedException(); }
	public static JMeasureMap LoadFromXml(JScenario scenario, XmlTextReader reader) { throw new NotImplementedException(); }
}
