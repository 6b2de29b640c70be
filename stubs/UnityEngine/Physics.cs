// Stands in for the Unity engine: Physics, ray casts against the box colliders in the scene.
using System;

namespace UnityEngine
{
	public class Physics
	{
		/// <summary>
		/// Tests every BoxCollider on a GameObject that is active in the hierarchy and whose layer
		/// is in layerMask (bit 1 &lt;&lt; layer), as a box with its centre and size in the GameObject's
		/// local space, moved, turned and scaled by its transform. On a hit within maxDistance it
		/// fills hitInfo with the nearest one and returns true. A ray starting inside a box hits it
		/// where it leaves.
		/// </summary>
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = new RaycastHit();
			bool found = false;
			float best = maxDistance;
			Vector3 dir = ray.direction;
			if (dir.Magnitude() < 0.5f) return false;
			foreach (GameObject go in Scene.LiveObjects())
			{
				if ((layerMask & (1 << go.layer)) == 0 || !go.activeInHierarchy) continue;
				Matrix4x4 toLocal = new Matrix4x4();
				bool haveMatrix = false;
				foreach (Component c in go.m_components)
				{
					BoxCollider box = c as BoxCollider;
					if (box == null || box.m_destroyed) continue;
					if (!haveMatrix)
					{
						toLocal = go.transform.localToWorldMatrix.InverseAffine();
						haveMatrix = true;
					}
					// The local ray is o + t d with the same t as in the world, since d is the world
					// direction (length 1) through the same linear map.
					Vector3 o = toLocal.MultiplyPoint3x4(ray.origin);
					Vector3 d = toLocal.MultiplyVector(dir);
					float t;
					if (HitBox(o, d, box.center - 0.5f * box.size, box.center + 0.5f * box.size, out t) && t <= best)
					{
						best = t;
						found = true;
						hitInfo.point = ray.origin + t * dir;
						hitInfo.distance = t;
						hitInfo.collider = box;
					}
				}
			}
			return found;
		}

		/// <summary>The slab test: the first t >= 0 where the ray is in the box.</summary>
		private static bool HitBox(Vector3 o, Vector3 d, Vector3 min, Vector3 max, out float t)
		{
			double tNear = double.NegativeInfinity, tFar = double.PositiveInfinity;
			for (int i = 0; i < 3; i++)
			{
				double lo = Math.Min(min[i], max[i]), hi = Math.Max(min[i], max[i]);
				if (Math.Abs(d[i]) < 1e-12)
				{
					if (o[i] < lo || o[i] > hi) { t = 0f; return false; }
					continue;
				}
				double t1 = (lo - o[i]) / d[i], t2 = (hi - o[i]) / d[i];
				if (t1 > t2) { double s = t1; t1 = t2; t2 = s; }
				if (t1 > tNear) tNear = t1;
				if (t2 < tFar) tFar = t2;
				if (tNear > tFar || tFar < 0) { t = 0f; return false; }
			}
			t = (float)(tNear >= 0 ? tNear : tFar);
			return true;
		}
	}
}
