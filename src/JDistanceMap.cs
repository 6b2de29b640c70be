using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

public class JDistanceMap
{
	public JDistanceMap(JScenario scenario, JAnimalSpecies species) { throw new NotImplementedException(); }
	public void CalcOccurance() { throw new NotImplementedException(); }
}
