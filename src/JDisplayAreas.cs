/*
 * Builds the terrain overlay for an area map. SetupDisplayAreas instantiates one prefab per
 * non-empty map cell, fills each one's mesh from its terrain cell and gives them all one material
 * copy. Cleanup destroys those meshes, the objects and the material, then hides the root. Both
 * static methods go through self, so this instance's Awake must have run first.
 */
using UnityEngine;

public class JDisplayArea : MonoBehaviour {
	private Mesh mesh;
	
	private void Awake() {
		// Each area gets its own runtime mesh so SetupData can fill it and Cleanup can later
		// destroy it through the MeshFilter.
		mesh = new Mesh();
		GetComponent<MeshFilter>().sharedMesh = mesh;
	}

	public void SetupData(JTerrainData data, JAreaMapCell mapCell, int cx, int cy) {
		mapCell.GenerateMeshShowOnePlus(data.GetCell(cx, cy), mesh);
		// Destroying only this component keeps the GameObject, its MeshFilter and the generated
		// mesh alive until Cleanup; the areas array then holds a destroyed reference.
		Destroy(this);
	}
	
	public void SetMaterial(Material mat) {
		GetComponent<MeshRenderer>().sharedMaterial = mat;
	}
}

public class JDisplayAreas : MonoBehaviour {

	public GameObject displayAreaPrefab;
	public JTerrainData data;
	
	public static JDisplayAreas self;

	private JDisplayArea[,] areas;

	public Material baseMaterial;
	private Material mat;
	
	private void Awake() {
		self = this;
	}

	private JDisplayArea MakeAreaGO(JAreaMapCell mapCell, int cx, int cy) {
		GameObject go = (GameObject)Instantiate(self.displayAreaPrefab);
		go.transform.parent = self.transform;
		// Cells sit 64 units apart in the parent's local space; cell (2, 3) lands at (128, 0,
		// 192).
		go.transform.localPosition = new Vector3(cx * 64, 0f, cy * 64);
		go.transform.localScale = Vector3.one;
		JDisplayArea jdArea = go.GetComponent<JDisplayArea>();
		jdArea.SetupData(this.data, mapCell, cx, cy);
		jdArea.SetMaterial(mat);
		self.areas[cy, cx] = jdArea;
		return jdArea;
	}
	
	public static void SetupDisplayAreas(Texture2D tex, JAreaMap map) {
		// The copy keeps the texture override below from changing the shared baseMaterial asset;
		// Cleanup destroys the copy.
		self.mat = new Material(self.baseMaterial);
		if (tex != null) {
			self.mat.mainTexture = tex;
		}
		self.data = JGameControl.scenario.data;
		JTerrainData data = JGameControl.scenario.data;
		self.areas = new JDisplayArea[data.cHeight,data.cWidth];
		for(int cy = 0; cy < data.cHeight; cy++) {
			for(int cx = 0; cx < data.cWidth; cx++) {
				JAreaMapCell mapCell = map.GetCell(cx, cy);
				if (!mapCell.IsEmpty()) {
					self.MakeAreaGO(mapCell, cx, cy);
				}
			}
		}
		self.gameObject.SetActive(true);
	}
	
	public static void Cleanup() {
		foreach(Transform t in self.transform) {
			Destroy(t.GetComponent<MeshFilter>().sharedMesh);
			Destroy(t.gameObject);
		}
		Destroy(self.mat);
		self.areas = null;
		self.gameObject.SetActive(false);
	}
}
