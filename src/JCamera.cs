using UnityEngine;

public class JCamera : MonoBehaviour
{
	/// <summary>
	/// Below this height the main camera is in its near view, close to the terrain.
	/// </summary>
	private const float NEAR_HEIGHT = 1000f;
	
	/// <summary>
	/// True while the main camera is in its near view, where the brush works.
	/// </summary>
	public static bool IsNear
	{
		get
		{
			Camera cam = Camera.main;
			return cam && cam.transform.position.y < NEAR_HEIGHT;
		}
	}
}
