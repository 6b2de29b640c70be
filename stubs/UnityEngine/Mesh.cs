// Stands in for the Unity engine: Mesh, vertices, uv, normals and triangles per submesh, kept in memory.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// The arrays are copied in and out, as Unity does. triangles reads all submeshes one after the
	/// other and setting it leaves one submesh; SetTriangles sets one submesh. Setting triangles
	/// (either way) and CombineMeshes recalculate the bounds, as in Unity.
	/// </summary>
	public sealed class Mesh : Object
	{
		private Vector3[] m_vertices = new Vector3[0];
		private Vector2[] m_uv = new Vector2[0];
		private Vector3[] m_normals = new Vector3[0];
		private List<int[]> m_submeshes = new List<int[]> { new int[0] };
		private Bounds m_bounds;

		public Mesh() { name = string.Empty; }

		public Vector3[] vertices
		{
			get { return (Vector3[])m_vertices.Clone(); }
			set { m_vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
		}

		public Vector2[] uv
		{
			get { return (Vector2[])m_uv.Clone(); }
			set { m_uv = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
		}

		/// <summary>One normal per vertex once RecalculateNormals has run (or CombineMeshes joined meshes that had them).</summary>
		public Vector3[] normals
		{
			get { return (Vector3[])m_normals.Clone(); }
		}

		/// <summary>All submeshes' triangles, one after the other; setting it leaves a single submesh.</summary>
		public int[] triangles
		{
			get
			{
				List<int> all = new List<int>();
				foreach (int[] t in m_submeshes) all.AddRange(t);
				return all.ToArray();
			}
			set
			{
				m_submeshes = new List<int[]> { value == null ? new int[0] : (int[])value.Clone() };
				RecalculateBounds();
			}
		}

		/// <summary>The triangles of one submesh.</summary>
		public int[] GetTriangles(int submesh)
		{
			if (submesh < 0 || submesh >= m_submeshes.Count)
				throw new IndexOutOfRangeException("Failed getting triangles. Submesh index is out of bounds.");
			return (int[])m_submeshes[submesh].Clone();
		}

		public int vertexCount { get { return m_vertices.Length; } }

		/// <summary>Setting it adds empty submeshes or drops the last ones.</summary>
		public int subMeshCount
		{
			get { return m_submeshes.Count; }
			set
			{
				if (value < 0) value = 0;
				while (m_submeshes.Count > value) m_submeshes.RemoveAt(m_submeshes.Count - 1);
				while (m_submeshes.Count < value) m_submeshes.Add(new int[0]);
			}
		}

		/// <summary>The box around the vertices, as of the last RecalculateBounds.</summary>
		public Bounds bounds { get { return m_bounds; } }

		/// <summary>Removes all vertices, uv, normals and triangles (one empty submesh is left).</summary>
		public void Clear()
		{
			m_vertices = new Vector3[0];
			m_uv = new Vector2[0];
			m_normals = new Vector3[0];
			m_submeshes = new List<int[]> { new int[0] };
			m_bounds = new Bounds();
		}

		/// <summary>Changes nothing here.</summary>
		public void MarkDynamic() { }

		/// <summary>Changes nothing here.</summary>
		public void Optimize() { }

		/// <summary>Each vertex gets the normalised sum of the normals of the triangles that use it, weighted by their areas.</summary>
		public void RecalculateNormals()
		{
			Vector3[] n = new Vector3[m_vertices.Length];
			foreach (int[] tris in m_submeshes)
				for (int i = 0; i + 2 < tris.Length; i += 3)
				{
					int a = tris[i], b = tris[i + 1], c = tris[i + 2];
					if (a < 0 || b < 0 || c < 0 || a >= n.Length || b >= n.Length || c >= n.Length) continue;
					Vector3 face = Vector3.Cross(m_vertices[b] - m_vertices[a], m_vertices[c] - m_vertices[a]);
					n[a] = n[a] + face;
					n[b] = n[b] + face;
					n[c] = n[c] + face;
				}
			for (int i = 0; i < n.Length; i++) n[i] = n[i].Normalized();
			m_normals = n;
		}

		public void RecalculateBounds()
		{
			if (m_vertices.Length == 0)
			{
				m_bounds = new Bounds();
				return;
			}
			Vector3 min = m_vertices[0], max = m_vertices[0];
			foreach (Vector3 v in m_vertices)
			{
				min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
				max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
			}
			m_bounds = Bounds.FromMinMax(min, max);
		}

		/// <summary>Sets the triangles of one submesh; the submesh must exist (see subMeshCount).</summary>
		public void SetTriangles(int[] triangles, int submesh)
		{
			if (submesh < 0 || submesh >= m_submeshes.Count)
			{
				Debug.LogError("Failed setting triangles. Submesh index is out of bounds.");
				return;
			}
			m_submeshes[submesh] = triangles == null ? new int[0] : (int[])triangles.Clone();
			RecalculateBounds();
		}

		/// <summary>
		/// Replaces this mesh with the instances joined: each instance's vertices (moved by its
		/// transform when useMatrices), uv and normals, and the triangles of its subMeshIndex,
		/// offset to the joined vertices. With mergeSubMeshes they all go in one submesh, otherwise
		/// each instance gets its own submesh.
		/// </summary>
		public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
		{
			List<Vector3> verts = new List<Vector3>();
			List<Vector2> uvs = new List<Vector2>();
			List<Vector3> norms = new List<Vector3>();
			bool anyUv = false, allNormals = true;
			List<int[]> parts = new List<int[]>();
			foreach (CombineInstance ci in combine ?? new CombineInstance[0])
			{
				Mesh m = ci.mesh;
				if (ReferenceEquals(m, null) || m.m_destroyed)
				{
					Debug.LogError("Combine mesh instance is null");
					continue;
				}
				if (m.m_uv.Length == m.m_vertices.Length && m.m_vertices.Length > 0) anyUv = true;
				if (m.m_normals.Length != m.m_vertices.Length) allNormals = false;
			}
			foreach (CombineInstance ci in combine ?? new CombineInstance[0])
			{
				Mesh m = ci.mesh;
				if (ReferenceEquals(m, null) || m.m_destroyed) continue;
				int offset = verts.Count;
				Matrix4x4 mat = ci.transform;
				for (int i = 0; i < m.m_vertices.Length; i++)
				{
					verts.Add(useMatrices ? mat.MultiplyPoint3x4(m.m_vertices[i]) : m.m_vertices[i]);
					if (anyUv) uvs.Add(i < m.m_uv.Length ? m.m_uv[i] : new Vector2(0f, 0f));
					if (allNormals) norms.Add(useMatrices ? NormalThrough(mat, m.m_normals[i]) : m.m_normals[i]);
				}
				int[] src = ci.subMeshIndex >= 0 && ci.subMeshIndex < m.m_submeshes.Count ? m.m_submeshes[ci.subMeshIndex] : new int[0];
				int[] tris = new int[src.Length];
				for (int i = 0; i < src.Length; i++) tris[i] = src[i] + offset;
				parts.Add(tris);
			}
			m_vertices = verts.ToArray();
			m_uv = uvs.ToArray();
			m_normals = norms.ToArray();
			if (mergeSubMeshes)
			{
				List<int> all = new List<int>();
				foreach (int[] p in parts) all.AddRange(p);
				m_submeshes = new List<int[]> { all.ToArray() };
			}
			else
			{
				m_submeshes = parts.Count == 0 ? new List<int[]> { new int[0] } : parts;
			}
			RecalculateBounds();
		}

		/// <summary>A normal through the matrix: by the inverse transpose, then normalised.</summary>
		private static Vector3 NormalThrough(Matrix4x4 m, Vector3 n)
		{
			Matrix4x4 inv = m.InverseAffine();
			Vector3 r = new Vector3(
				inv.m00 * n.x + inv.m10 * n.y + inv.m20 * n.z,
				inv.m01 * n.x + inv.m11 * n.y + inv.m21 * n.z,
				inv.m02 * n.x + inv.m12 * n.y + inv.m22 * n.z);
			return r.Normalized();
		}

		internal override Object CloneObject()
		{
			Mesh copy = (Mesh)base.CloneObject();
			copy.m_vertices = (Vector3[])m_vertices.Clone();
			copy.m_uv = (Vector2[])m_uv.Clone();
			copy.m_normals = (Vector3[])m_normals.Clone();
			copy.m_submeshes = new List<int[]>();
			foreach (int[] t in m_submeshes) copy.m_submeshes.Add((int[])t.Clone());
			return copy;
		}
	}
}
