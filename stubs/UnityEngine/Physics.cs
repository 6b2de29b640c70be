// Stands in for the Unity engine: Physics, ray casts against the box and terrain colliders in the scene.
using System;

namespace UnityEngine
{
	public class Physics
	{
		/// <summary>
		/// Tests every TerrainCollider (its heightmap, see HitTerrain) and BoxCollider on a GameObject
		/// that is active in the hierarchy and whose layer is in layerMask (bit 1 &lt;&lt; layer); a box
		/// has its centre and size in the GameObject's local space, moved, turned and scaled by its
		/// transform. On a hit within maxDistance it fills hitInfo with the nearest one and returns
		/// true. A ray starting inside a box hits it where it leaves.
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
					if (!(c is Collider) || c.m_destroyed) continue;
					float t;
					TerrainCollider terrain = c as TerrainCollider;
					if (terrain != null)
					{
						if (terrain.terrainData == null || !HitTerrain(ray.origin, dir, go.transform.position, terrain.terrainData, out t)) continue;
					}
					else
					{
						BoxCollider box = (BoxCollider)c;
						if (!haveMatrix)
						{
							toLocal = go.transform.localToWorldMatrix.InverseAffine();
							haveMatrix = true;
						}
						// The local ray is o + t d with the same t as in the world, since d is the world
						// direction (length 1) through the same linear map.
						Vector3 o = toLocal.MultiplyPoint3x4(ray.origin);
						Vector3 d = toLocal.MultiplyVector(dir);
						if (!HitBox(o, d, box.center - 0.5f * box.size, box.center + 0.5f * box.size, out t)) continue;
					}
					if (t <= best)
					{
						best = t;
						found = true;
						hitInfo.point = ray.origin + t * dir;
						hitInfo.distance = t;
						hitInfo.collider = (Collider)c;
					}
				}
			}
			return found;
		}

		/// <summary>The slab test: the first t >= 0 where the ray is in the box.</summary>
		private static bool HitBox(Vector3 o, Vector3 d, Vector3 min, Vector3 max, out float t)
		{
			double tNear, tFar;
			bool hit = Slab(o, d, min, max, out tNear, out tFar);
			t = hit ? (float)(tNear >= 0 ? tNear : tFar) : 0f;
			return hit;
		}

		/// <summary>Where the ray enters and leaves the box; false when it misses it or it lies behind.</summary>
		private static bool Slab(Vector3 o, Vector3 d, Vector3 min, Vector3 max, out double tNear, out double tFar)
		{
			tNear = double.NegativeInfinity;
			tFar = double.PositiveInfinity;
			for (int i = 0; i < 3; i++)
			{
				double lo = Math.Min(min[i], max[i]), hi = Math.Max(min[i], max[i]);
				if (Math.Abs(d[i]) < 1e-12)
				{
					if (o[i] < lo || o[i] > hi) return false;
					continue;
				}
				double t1 = (lo - o[i]) / d[i], t2 = (hi - o[i]) / d[i];
				if (t1 > t2) { double s = t1; t1 = t2; t2 = s; }
				if (t1 > tNear) tNear = t1;
				if (t2 < tFar) tFar = t2;
				if (tNear > tFar || tFar < 0) return false;
			}
			return true;
		}

		/// <summary>
		/// The first t where the ray is on or below the heightmap standing at pos: walked through the
		/// terrain's box in steps of half a sample, then halved down between the last two steps.
		/// </summary>
		private static bool HitTerrain(Vector3 o, Vector3 d, Vector3 pos, TerrainData data, out float t)
		{
			double tNear, tFar;
			t = 0f;
			if (data.heightmapResolution < 2 || !Slab(o, d, pos, pos + data.size, out tNear, out tFar)) return false;
			float step = Math.Min(data.size.x, data.size.z) / (data.heightmapResolution - 1) * 0.5f;
			float before = (float)Math.Max(tNear, 0.0);
			for (float at = before; ; at = Math.Min(at + step, (float)tFar))
			{
				if (Above(o, d, pos, data, at) <= 0f)
				{
					for (int i = 0; i < 30 && at - before > 1e-4f; i++)
					{
						float mid = 0.5f * (before + at);
						if (Above(o, d, pos, data, mid) <= 0f) at = mid; else before = mid;
					}
					t = at;
					return true;
				}
				if (at >= tFar) return false;
				before = at;
			}
		}

		private static float Above(Vector3 o, Vector3 d, Vector3 pos, TerrainData data, float t)
		{
			Vector3 p = o + t * d;
			return p.y - pos.y - data.SampleHeight(p.x - pos.x, p.z - pos.z);
		}
	}
}
