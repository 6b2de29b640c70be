using System;
using UnityEngine;

/// <summary>
/// One vegetation type of a succession: its tiles, the steps that lead to other vegetation, the
/// parameter changes and the measures that may be taken on it.
/// </summary>
[Serializable]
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

	public JXVegetation()
	{
		// Starts with empty arrays, so none of them is ever null.
		tiles = new JXTerrainTile[0];
		newParams = new NewParam[0];
		steps = new Step[0];
		changes = new ParamChange[0];
		acceptableMeasures = new EActionTypes[0];
	}

	/// <summary>
	/// A measure is valid when it, or the group it belongs to, is among the acceptable measures.
	/// </summary>
	public bool IsValidMeasure(EActionTypes action)
	{
		int group = (int)action & 0xF0;
		foreach (EActionTypes measure in acceptableMeasures)
		{
			if (measure == action || (int)measure == group)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Stable when no step without a measure (GeenActie) leads on to another vegetation. Needs
	/// index and steps to be set.
	/// </summary>
	public void UpdateStableParam()
	{
		isStable = true;
		foreach (Step step in steps)
		{
			if (step.action == EActionTypes.GeenActie && step.newVegetation != index)
			{
				isStable = false;
				return;
			}
		}
	}

	/// <summary>
	/// A parameter set to a random value in minRange..maxRange when the vegetation is entered.
	/// </summary>
	[Serializable]
	public class NewParam
	{
		public EParamTypes type;
		public byte minRange;
		public byte maxRange;
	}

	/// <summary>
	/// A step only applies while the parameter lies in minRange..maxRange.
	/// </summary>
	[Serializable]
	public class ParamCondition
	{
		public EParamTypes type;
		public byte minRange;
		public byte maxRange;
	}

	/// <summary>
	/// Adds delta to the parameter and keeps the result in minRange..maxRange.
	/// </summary>
	[Serializable]
	public class ParamDelta
	{
		public EParamTypes type;
		public int delta;
		public byte minRange;
		public byte maxRange;
	}

	/// <summary>
	/// With the action and the chance, leads to vegetation newVegetation of the same succession.
	/// </summary>
	[Serializable]
	public class Step
	{
		public EActionTypes action;
		public float chance;
		public int newVegetation;
		public ParamCondition[] conditions;

		public Step()
		{
			conditions = new ParamCondition[0];
		}
	}

	/// <summary>
	/// With the action and the chance, changes parameters by its deltas.
	/// </summary>
	[Serializable]
	public class ParamChange
	{
		public EActionTypes action;
		public float chance;
		public ParamDelta[] deltas;

		public ParamChange()
		{
			deltas = new ParamDelta[0];
		}
	}
}
