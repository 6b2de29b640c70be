using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

public class EcoTileVar : EcoValue
{
	public EcoTileVar(EcoContext context, int x, int y, string name) { throw new NotImplementedException(); }
}
