using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

public class EcoScript
{
	public EcoScript() { throw new NotImplementedException(); }
	public EcoBlock ParseBlock(EcoContext context, string script) { throw new NotImplementedException(); }
}
