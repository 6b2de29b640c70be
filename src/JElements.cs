using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

public class JElements : MonoBehaviour
{
	public static JElements self;
	public JXTEExtraTileLayerPrototype[] layerPrototypes;
	public PrefabWrapper[] wrappedObjectPrefabs;
	public static GameObject GetAnimalPrefab(EAnimalTypes animal) { throw new NotImplementedException(); }
	public static BuildingWrapper GetBuildingWrapper(string name) { throw new NotImplementedException(); }
	public static JXTEExtraTileLayerPrototype GetTileLayerPrototype(int index) { throw new NotImplementedException(); }
	public static DetailPrototype GetDetailPrototype(int index) { throw new NotImplementedException(); }
	public static int FindTreePrototype(string name) { throw new NotImplementedException(); }
	public static int FindObject(string name) { throw new NotImplementedException(); }
	public static int FindDetailPrototype(string name) { throw new NotImplementedException(); }
	public static int FindIndexOfExtraTileLayer(string name) { throw new NotImplementedException(); }

	public class BuildingWrapper
	{
		public string name;
		public string matName;
		public GameObject prefab;
		public Mesh mesh;
		public Material material;
	}

	public class PrefabWrapper
	{
		public GameObject prefab;
	}
}
