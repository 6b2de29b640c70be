using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

public class JXVegetation
{
	public string name;
	public int index;
	public JXSuccession succession;
	public Color32 colour;
	public bool isStable;
	public JXTerrainTile[] tiles;
	public NewParam[] newParams;
	public Step[] steps;
	public ParamChange[] changes;
	public EActionTypes[] acceptableMeasures;
	public bool IsValidMeasure(EActionTypes action) { throw new NotImplementedException(); }
	public void UpdateStableParam() { throw new NotImplementedException(); }

	public class NewParam
	{
		public EParamTypes type;
		public byte minRange;
		public byte maxRange;
	}

	public class ParamCondition
	{
		public EParamTypes type;
		public byte minRange;
		public byte maxRange;
	}

	public class ParamDelta
	{
		public EParamTypes type;
		public int delta;
		public byte minRange;
		public byte maxRange;
	}

	public class Step
	{
		public EActionTypes action;
		public float chance;
		public int newVegetation;
		public ParamCondition[] conditions;
	}

	public class ParamChange
	{
		public EActionTypes action;
		public float chance;
		public ParamDelta[] deltas;
	}
}
