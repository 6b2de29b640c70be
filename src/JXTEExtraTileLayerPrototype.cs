using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

public class JXTEExtraTileLayerPrototype
{
	public bool useWaterHeights;
	public Material material;
}
