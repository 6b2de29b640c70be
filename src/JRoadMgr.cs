using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

public class JRoadMgr
{
	public JRoadMgr(JScenario scenario) { throw new NotImplementedException(); }
	public void Load(JScenario scenario) { throw new NotImplementedException(); }
	public void Save(string path) { throw new NotImplementedException(); }
	public void MoveRoads(int offsetX, int offsetY, int width, int height) { throw new NotImplementedException(); }
}
