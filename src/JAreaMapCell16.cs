using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

public class JAreaMapCell16 : JAreaMapCell
{
	public JAreaMapCell16(int cx, int cy) { throw new NotImplementedException(); }
}
