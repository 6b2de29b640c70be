using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

public class JEditArea : MonoBehaviour
{
	public void ProcessPoints(JEditAreas.ProcessPoint handler) { throw new NotImplementedException(); }
	public void GenerateMesh() { throw new NotImplementedException(); }
	public void SetOffset(JTerrainData data, int sx, int sy) { throw new NotImplementedException(); }
	public void Set(int x, int y, int v) { throw new NotImplementedException(); }
	public void Add(int x, int y, int v) { throw new NotImplementedException(); }
	public bool Sub(int x, int y, int v) { throw new NotImplementedException(); }
}
