using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

public class EcoBlock
{
	public void Execute(EcoContext context) { throw new NotImplementedException(); }
}
