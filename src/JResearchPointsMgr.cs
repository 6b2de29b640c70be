using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

public class JResearchPointsMgr
{
	public static void SetMessage(JResearchPoint point, string msg, int lines, Vector3 position) { throw new NotImplementedException(); }
	public static void ClearMessage(JResearchPoint point) { throw new NotImplementedException(); }
	public static long DoSuccessionAtCell(int cx, int cy) { throw new NotImplementedException(); }
}
