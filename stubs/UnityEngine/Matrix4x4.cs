// Stands in for the Unity engine: Matrix4x4, a 4x4 matrix (column vectors: M * p) for positions, rotations and scales.
using System;

namespace UnityEngine
{
	public struct Matrix4x4
	{
		// Row-column entries; a new Matrix4x4() is all zeros, as in Unity.
		internal float m00, m01, m02, m03;
		internal float m10, m11, m12, m13;
		internal float m20, m21, m22, m23;
		internal float m30, m31, m32, m33;

		internal static Matrix4x4 identity
		{
			get
			{
				Matrix4x4 m = new Matrix4x4();
				m.m00 = m.m11 = m.m22 = m.m33 = 1f;
				return m;
			}
		}

		/// <summary>Sets this to translate by pos after rotating by q after scaling by s.</summary>
		public void SetTRS(Vector3 pos, Quaternion q, Vector3 s)
		{
			this = TRS(pos, q, s);
		}

		internal static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
		{
			q = Quaternion.Normalize(q);
			// The columns are the rotated, scaled axes.
			Vector3 cx = q * new Vector3(s.x, 0f, 0f);
			Vector3 cy = q * new Vector3(0f, s.y, 0f);
			Vector3 cz = q * new Vector3(0f, 0f, s.z);
			Matrix4x4 m = new Matrix4x4();
			m.m00 = cx.x; m.m01 = cy.x; m.m02 = cz.x; m.m03 = pos.x;
			m.m10 = cx.y; m.m11 = cy.y; m.m12 = cz.y; m.m13 = pos.y;
			m.m20 = cx.z; m.m21 = cy.z; m.m22 = cz.z; m.m23 = pos.z;
			m.m30 = 0f; m.m31 = 0f; m.m32 = 0f; m.m33 = 1f;
			return m;
		}

		/// <summary>Transforms a position by the rotation, scale and translation parts (the bottom row is ignored).</summary>
		public Vector3 MultiplyPoint3x4(Vector3 point)
		{
			return new Vector3(
				m00 * point.x + m01 * point.y + m02 * point.z + m03,
				m10 * point.x + m11 * point.y + m12 * point.z + m13,
				m20 * point.x + m21 * point.y + m22 * point.z + m23);
		}

		/// <summary>Transforms a direction by the rotation and scale parts only.</summary>
		internal Vector3 MultiplyVector(Vector3 v)
		{
			return new Vector3(
				m00 * v.x + m01 * v.y + m02 * v.z,
				m10 * v.x + m11 * v.y + m12 * v.z,
				m20 * v.x + m21 * v.y + m22 * v.z);
		}

		internal static Matrix4x4 Mul(Matrix4x4 a, Matrix4x4 b)
		{
			Matrix4x4 r = new Matrix4x4();
			for (int i = 0; i < 4; i++)
				for (int j = 0; j < 4; j++)
				{
					float sum = 0f;
					for (int k = 0; k < 4; k++) sum += a[i, k] * b[k, j];
					r[i, j] = sum;
				}
			return r;
		}

		internal float this[int row, int col]
		{
			get
			{
				switch (row * 4 + col)
				{
					case 0: return m00; case 1: return m01; case 2: return m02; case 3: return m03;
					case 4: return m10; case 5: return m11; case 6: return m12; case 7: return m13;
					case 8: return m20; case 9: return m21; case 10: return m22; case 11: return m23;
					case 12: return m30; case 13: return m31; case 14: return m32; case 15: return m33;
					default: throw new IndexOutOfRangeException();
				}
			}
			set
			{
				switch (row * 4 + col)
				{
					case 0: m00 = value; break; case 1: m01 = value; break; case 2: m02 = value; break; case 3: m03 = value; break;
					case 4: m10 = value; break; case 5: m11 = value; break; case 6: m12 = value; break; case 7: m13 = value; break;
					case 8: m20 = value; break; case 9: m21 = value; break; case 10: m22 = value; break; case 11: m23 = value; break;
					case 12: m30 = value; break; case 13: m31 = value; break; case 14: m32 = value; break; case 15: m33 = value; break;
					default: throw new IndexOutOfRangeException();
				}
			}
		}

		/// <summary>The inverse of an affine matrix (bottom row 0, 0, 0, 1); a singular one gives all zeros.</summary>
		internal Matrix4x4 InverseAffine()
		{
			double a = m00, b = m01, c = m02, d = m10, e = m11, f = m12, g = m20, h = m21, i = m22;
			double A = e * i - f * h, B = -(d * i - f * g), C = d * h - e * g;
			double det = a * A + b * B + c * C;
			Matrix4x4 r = new Matrix4x4();
			if (Math.Abs(det) < 1e-20) return r;
			double inv = 1.0 / det;
			r.m00 = (float)(A * inv); r.m01 = (float)(-(b * i - c * h) * inv); r.m02 = (float)((b * f - c * e) * inv);
			r.m10 = (float)(B * inv); r.m11 = (float)((a * i - c * g) * inv); r.m12 = (float)(-(a * f - c * d) * inv);
			r.m20 = (float)(C * inv); r.m21 = (float)(-(a * h - b * g) * inv); r.m22 = (float)((a * e - b * d) * inv);
			Vector3 t = r.MultiplyVector(new Vector3(m03, m13, m23));
			r.m03 = -t.x; r.m13 = -t.y; r.m23 = -t.z;
			r.m33 = 1f;
			return r;
		}
	}
}
