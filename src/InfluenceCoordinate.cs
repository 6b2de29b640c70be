using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

public class InfluenceCoordinate
{
	public int x;
	public int y;
	public int v;
}
