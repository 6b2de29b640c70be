/*
 * Passes error messages to Unity's Debug.LogError.
 */
using UnityEngine;

public static class MyDebug
{
	public static void LogError(string msg)
	{
		Debug.LogError(msg);
	}
}
