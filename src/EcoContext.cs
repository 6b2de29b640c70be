using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

public class EcoContext
{
	public Dictionary<string, EcoBaseFunction> functions;
	public void Push() { throw new NotImplementedException(); }
	public void PopAll() { throw new NotImplementedException(); }
	public List<Dictionary<string, EcoVar>> PopAllReturnStack() { throw new NotImplementedException(); }
	public void PushStackBack(List<Dictionary<string, EcoVar>> stack) { throw new NotImplementedException(); }
	public void Set(string name, bool value) { throw new NotImplementedException(); }
	public EcoValue Get(string name) { throw new NotImplementedException(); }
	public void SaveVars(XmlTextWriter writer) { throw new NotImplementedException(); }
	public void LoadVar(XmlTextReader reader) { throw new NotImplementedException(); }
}
