using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

public abstract class JAreaMap
{
	protected JAreaMapCell[,] maps;
	protected JAreaMap() { }
	protected JAreaMapCell[,] CloneMap() { throw new NotImplementedException(); }
	public virtual JAreaMap Clone() { throw new NotImplementedException(); }
	public virtual void SaveToXml(XmlTextWriter writer) { throw new NotImplementedException(); }
	public virtual void CopyInto(JAreaMap targetMap, bool onlyCopyChangedCells) { throw new NotImplementedException(); }
	public JAreaMapCell GetCell(int cx, int cy) { throw new NotImplementedException(); }
	public int Count(int value) { throw new NotImplementedException(); }
}
