using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

public struct Coordinate
{
	public int x;
	public int y;
	public Coordinate(int x, int y) { throw new NotImplementedException(); }
}
