using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

public abstract class JAreaMapCell
{
	public int cx;
	public int cy;
	public static JAreaMapCell LoadFromXML(XmlTextReader reader) { throw new NotImplementedException(); }
	public virtual void SaveToXml(XmlTextWriter writer) { throw new NotImplementedException(); }
	public virtual int Get(int x, int y) { throw new NotImplementedException(); }
	public virtual void Set(int x, int y, int v) { throw new NotImplementedException(); }
	public virtual void Clear(int x, int y) { throw new NotImplementedException(); }
	public virtual int GetCount(int value) { throw new NotImplementedException(); }
	public virtual bool IsEmpty() { throw new NotImplementedException(); }
	public virtual void GenerateMeshShowOnePlus(JCellData cell, Mesh mesh) { throw new NotImplementedException(); }
}
