using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

public class JBuildingHandle : MonoBehaviour
{
	public JCellData cell;
	public JCellData.BuildingData data;
}
