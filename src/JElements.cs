using UnityEngine;

/// <summary>
/// The scene's asset registry. The scene fills the public arrays; the static methods reach them
/// through self.
/// </summary>
public class JElements : MonoBehaviour
{
	public static JElements self;

	/// <summary>
	/// Indexed by (int)EAnimalTypes.
	/// </summary>
	public GameObject[] animalPrefabs = new GameObject[0];
	public GameObject[] buildingPrefabs = new GameObject[0];
	public GameObject[] treePrototypes = new GameObject[0];
	public GameObject[] objectPrefabs = new GameObject[0];
	public DetailPrototype[] detailPrototypes = new DetailPrototype[0];
	public JXTEExtraTileLayerPrototype[] layerPrototypes = new JXTEExtraTileLayerPrototype[0];

	/// <summary>
	/// objectPrefabs wrapped, at the same indices. Set by Awake.
	/// </summary>
	public PrefabWrapper[] wrappedObjectPrefabs;

	private BuildingWrapper[] wrappedBuildings;

	void Awake()
	{
		self = this;
		wrappedObjectPrefabs = new PrefabWrapper[objectPrefabs.Length];
		for (int i = 0; i < objectPrefabs.Length; i++)
		{
			wrappedObjectPrefabs[i] = new PrefabWrapper();
			wrappedObjectPrefabs[i].prefab = objectPrefabs[i];
		}
		wrappedBuildings = new BuildingWrapper[buildingPrefabs.Length];
		for (int i = 0; i < buildingPrefabs.Length; i++)
		{
			GameObject prefab = buildingPrefabs[i];
			BuildingWrapper building = new BuildingWrapper();
			building.name = prefab.name;
			building.prefab = prefab;
			building.mesh = prefab.GetComponent<MeshFilter>().sharedMesh;
			building.material = prefab.renderer.sharedMaterial;
			building.matName = building.material.name;
			wrappedBuildings[i] = building;
		}
	}

	public static GameObject GetAnimalPrefab(EAnimalTypes animal)
	{
		return self.animalPrefabs[(int)animal];
	}

	/// <summary>
	/// The building of that name, or null.
	/// </summary>
	public static BuildingWrapper GetBuildingWrapper(string name)
	{
		foreach (BuildingWrapper building in self.wrappedBuildings)
		{
			if (building.name == name)
			{
				return building;
			}
		}
		return null;
	}

	public static JXTEExtraTileLayerPrototype GetTileLayerPrototype(int index)
	{
		return self.layerPrototypes[index];
	}

	public static DetailPrototype GetDetailPrototype(int index)
	{
		return self.detailPrototypes[index];
	}

	/// <summary>
	/// The index of the tree prototype of that name, or -1.
	/// </summary>
	public static int FindTreePrototype(string name)
	{
		for (int i = 0; i < self.treePrototypes.Length; i++)
		{
			if (self.treePrototypes[i].name == name)
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// The index of the object prefab of that name, or -1.
	/// </summary>
	public static int FindObject(string name)
	{
		for (int i = 0; i < self.objectPrefabs.Length; i++)
		{
			if (self.objectPrefabs[i].name == name)
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// The index of the detail prototype of that name, or -1. A detail is named after its mesh
	/// prototype, or after its texture when it has none.
	/// </summary>
	public static int FindDetailPrototype(string name)
	{
		for (int i = 0; i < self.detailPrototypes.Length; i++)
		{
			DetailPrototype detail = self.detailPrototypes[i];
			string detailName = (detail.prototype != null) ? detail.prototype.name : detail.prototypeTexture.name;
			if (detailName == name)
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// The index of the extra tile layer whose material has that name, or -1.
	/// </summary>
	public static int FindIndexOfExtraTileLayer(string name)
	{
		for (int i = 0; i < self.layerPrototypes.Length; i++)
		{
			if (self.layerPrototypes[i].material.name == name)
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// A building prefab with the mesh and material it is drawn with.
	/// </summary>
	public class BuildingWrapper
	{
		public string name;
		public string matName;
		public GameObject prefab;
		public Mesh mesh;
		public Material material;
	}

	/// <summary>
	/// An object prefab; also the key under which JCellData gathers the prefab's instances.
	/// </summary>
	public class PrefabWrapper
	{
		public GameObject prefab;
	}
}
