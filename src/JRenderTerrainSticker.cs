using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

public class JRenderTerrainSticker
{
	public List<Vector3> points;
	public List<Vector2> uvs;
	public List<int>[] indices;
	public JRenderTerrainSticker(int layerCount, int cellSize, float offset) { throw new NotImplementedException(); }
	public void AddTile(int layer, int x, int y, float[,] heightMap) { throw new NotImplementedException(); }
}
