using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

public class JAnimalSpecies
{
	public int index;
	public Nest[] nests;

	public class Nest
	{
		public Coordinate position;
		public int females;
		public int males;
	}
}
