using UnityEngine;

public class JEditor : MonoBehaviour
{
	/// <summary>
	/// The scenario that JGameControl has loaded.
	/// </summary>
	public JScenario scenario
	{
		get { return JGameControl.scenario; }
	}
}
