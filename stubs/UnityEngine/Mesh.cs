// Stands in for the Unity engine (skeleton).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		public Mesh() { throw new NotImplementedException(); }
		public Vector3[] vertices { get; set; }
		public Vector2[] uv { get; set; }
		public int[] triangles { get; set; }
		public int vertexCount { get; }
		public int subMeshCount { get; set; }
		public Bounds bounds { get; }
		public void Clear() { throw new NotImplementedException(); }
		public void MarkDynamic() { throw new NotImplementedException(); }
		public void Optimize() { throw new NotImplementedException(); }
		public void RecalculateNormals() { throw new NotImplementedException(); }
		public void RecalculateBounds() { throw new NotImplementedException(); }
		public void SetTriangles(int[] triangles, int submesh) { throw new NotImplementedException(); }
		public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices) { throw new NotImplementedException(); }
	}
}
