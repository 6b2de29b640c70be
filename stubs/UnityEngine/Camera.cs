// Stands in for the Unity engine: Camera, a viewpoint with a plain perspective (it draws nothing).
using System;

namespace UnityEngine
{
	public sealed class Camera : Behaviour
	{
		/// <summary>The vertical field of view, in degrees.</summary>
		internal const float FieldOfView = 60f;

		/// <summary>
		/// The first enabled Camera, in the order the GameObjects were made, on a GameObject that is
		/// active in the hierarchy and tagged "MainCamera"; null when there is none.
		/// </summary>
		public static Camera main
		{
			get
			{
				foreach (GameObject go in Scene.LiveObjects())
				{
					if (go.tag != "MainCamera" || !go.activeInHierarchy) continue;
					foreach (Component c in go.m_components)
					{
						Camera cam = c as Camera;
						if (cam != null && !cam.m_destroyed && cam.enabled) return cam;
					}
				}
				return null;
			}
		}

		public RenderTexture targetTexture { get; set; }

		/// <summary>Draws nothing.</summary>
		public void Render() { }

		/// <summary>
		/// The ray from the camera's world position through the pixel (x from the left, y from the
		/// bottom of Screen.width x Screen.height), with a 60 degree vertical field of view and the
		/// screen's aspect ratio, turned by the camera's world rotation (it looks along its forward).
		/// </summary>
		public Ray ScreenPointToRay(Vector3 pos)
		{
			float w = Math.Max(1, Screen.width), h = Math.Max(1, Screen.height);
			float tanHalf = (float)Math.Tan(FieldOfView * 0.5 * Math.PI / 180.0);
			float nx = pos.x / w * 2f - 1f, ny = pos.y / h * 2f - 1f;
			Vector3 local = new Vector3(nx * tanHalf * (w / h), ny * tanHalf, 1f);
			Transform t = transform;
			return new Ray(t.position, t.rotation * local);
		}
	}
}
