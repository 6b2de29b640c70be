/*
 * Orients a research-point label toward the camera. On mouse hover it sends the point's
 * measurements to JResearchPointsMgr as text, and clears that message when the mouse leaves.
 */
using UnityEngine;

public class JDisplayTag : MonoBehaviour {
	Transform myTransform;
	
	private static Quaternion topRotation = Quaternion.Euler(30, 0, 0); 
	
	public JResearchPoint point;
	
	private void Awake() {
		myTransform = transform;
		Camera mainCamera = Camera.main;
		if (mainCamera) {
			UpdateRotation(mainCamera.transform.position, mainCamera.transform.forward);
		}
	}
	
	public void UpdateRotation(Vector3 cameraPosition, Vector3 cameraFwd) {
		Vector3 mypos = myTransform.position;
		// When the camera looks almost straight down, the label takes a fixed 30 degree tilt
		// instead of tracking the camera.
		if (cameraFwd.y < -0.9f) {
			myTransform.localRotation = topRotation;
		} else {
			Vector3 target = cameraPosition;
			// The target height weights the label three to one against the camera; a camera at y
			// 40 and a label at y 0 give 10.
			target.y = (target.y + 3 * mypos.y) / 4;
			myTransform.LookAt(target - 50 * cameraFwd);
		}
	}

	// What a hack...
	private static int CountNL(string str) {
		// "a\nb\n" splits into three parts, giving 2 newlines.
		return str.Split(new char[]{'\n'}).Length - 1;
	}
	
	/**
	 * Display the info of this display tag on the result panel.
	 */
	private void OnMouseEnter() {
		string str = string.Empty;
		foreach(JResearchPoint.Measurement measurement in point.measurements) {
			string append = measurement.researchType.ToString() + "Jaar " + measurement.year + "\n";
			if (measurement.msg == null) {
				append += "Data nog niet beschikbaar\n";
			} else {
				append += measurement.msg;
			}
			if (str != string.Empty) {
				append += "\n";
			}
			// Prepending puts the last measurement on top, and every block except the first one
			// built gets the extra separating newline.
			str = append + str;
		}
		JResearchPointsMgr.SetMessage(point, str, CountNL(str), transform.position);
	}

	/**
	 * Return the results panel to the normal city text.
	 */	
	private void OnMouseExit() {
		JResearchPointsMgr.ClearMessage(point);
	}
}
