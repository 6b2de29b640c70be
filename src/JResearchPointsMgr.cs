using System.Collections.Generic;
using UnityEngine;

public class JResearchPointsMgr : MonoBehaviour {
	private const float PANEL_WIDTH = 200f;
	private const float LINE_HEIGHT = 20f;

	/// <summary>
	/// The parameters each research type reads at its point.
	/// </summary>
	private static readonly Dictionary<EResearchTypes, EParamTypes[]> readings = new Dictionary<EResearchTypes, EParamTypes[]> {
		{ EResearchTypes.BodemSamenstelling, new EParamTypes[] { EParamTypes.Zand, EParamTypes.Klei, EParamTypes.Silt, EParamTypes.Veen } },
		{ EResearchTypes.VoedselGraad, new EParamTypes[] { EParamTypes.VoedselRijkdom, EParamTypes.PH } },
		{ EResearchTypes.WaterHuishouding, new EParamTypes[] { EParamTypes.GrondWaterLaag, EParamTypes.GrondWaterHoog, EParamTypes.KwelDruk, EParamTypes.WaterStroming } },
		{ EResearchTypes.PeilbuisExtra1, new EParamTypes[] { EParamTypes.Extra1 } },
		{ EResearchTypes.PeilbuisExtra2, new EParamTypes[] { EParamTypes.Extra2 } },
		{ EResearchTypes.PeilbuisExtra3, new EParamTypes[] { EParamTypes.Extra3 } },
		{ EResearchTypes.PeilbuisExtra4, new EParamTypes[] { EParamTypes.Extra4 } },
	};

	public GameObject tagPrefab;

	private Dictionary<JResearchPoint, GameObject> tags = new Dictionary<JResearchPoint, GameObject>();

	private static JResearchPoint messagePoint;
	private static string message;
	private static int messageLines;

	public static void SetMessage(JResearchPoint point, string msg, int lines, Vector3 position) {
		messagePoint = point;
		message = msg;
		messageLines = lines;
	}

	public static void ClearMessage(JResearchPoint point) {
		if (messagePoint == point) {
			messagePoint = null;
			message = null;
			messageLines = 0;
		}
	}

	/// <summary>
	/// Measures the unmeasured measurements of the research points in cell (cx, cy) and returns
	/// their costs.
	/// </summary>
	public static long DoSuccessionAtCell(int cx, int cy) {
		JScenario scenario = JGameControl.scenario;
		if (scenario.progress == null) {
			return 0;
		}
		long costs = 0;
		foreach (JResearchPoint point in scenario.progress.GetResearchPointsArray()) {
			if (point.x / JTerrainData.CELL_SIZE != cx || point.y / JTerrainData.CELL_SIZE != cy) {
				continue;
			}
			foreach (JResearchPoint.Measurement measurement in point.measurements) {
				if (measurement.msg == null) {
					measurement.msg = Measure(scenario.data, measurement.researchType, point.x, point.y);
					costs += scenario.research[measurement.researchType].costPerTile;
				}
			}
		}
		return costs;
	}

	/// <summary>
	/// One "name: value" line for each parameter the research type reads at (x, y).
	/// </summary>
	private static string Measure(JTerrainData data, EResearchTypes researchType, int x, int y) {
		string str = string.Empty;
		EParamTypes[] paramTypes;
		if (readings.TryGetValue(researchType, out paramTypes)) {
			foreach (EParamTypes t in paramTypes) {
				str += t.ToString() + ": " + data.GetData(t, x, y) + "\n";
			}
		}
		return str;
	}

	private void Update() {
		JScenario scenario = JGameControl.scenario;
		JResearchPoint[] points = (scenario != null && scenario.progress != null) ? scenario.progress.GetResearchPointsArray() : new JResearchPoint[0];
		HashSet<JResearchPoint> current = new HashSet<JResearchPoint>(points);
		List<JResearchPoint> removed = new List<JResearchPoint>();
		foreach (JResearchPoint point in tags.Keys) {
			if (!current.Contains(point)) {
				removed.Add(point);
			}
		}
		foreach (JResearchPoint point in removed) {
			Destroy(tags[point]);
			tags.Remove(point);
			ClearMessage(point);
		}
		foreach (JResearchPoint point in points) {
			if (!tags.ContainsKey(point)) {
				// The tag stands on the centre of the point's tile; one tile spans 20 world units.
				Vector3 pos = new Vector3((point.x + .5f) * JTerrainData.HORIZONTAL_SCALE, scenario.data.GetHeight(point.x, point.y), (point.y + .5f) * JTerrainData.HORIZONTAL_SCALE);
				GameObject go = (GameObject)Instantiate(tagPrefab, pos, Quaternion.identity);
				go.transform.parent = transform;
				go.GetComponent<JDisplayTag>().point = point;
				tags.Add(point, go);
			}
		}
	}

	private void OnGUI() {
		if (message != null) {
			// The text ends each line with a newline, so one line more leaves room for a last line
			// without one.
			GUI.Label(new Rect(Screen.width - PANEL_WIDTH, 0, PANEL_WIDTH, (messageLines + 1) * LINE_HEIGHT), message);
		}
	}
}
