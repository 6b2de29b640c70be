using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

public class EcoBoolValue : EcoValue
{
	public bool v;
	public static EcoBoolValue Cast(bool b) { throw new NotImplementedException(); }
}
