/*
 * Container for the mode buttons. At start it moves to the screen's left edge at its own depth
 * while keeping its height, and Redraw refreshes each child ModeBtn's texture from Global.mLane.
 */
using UnityEngine;

public class ModeBtns : MonoBehaviour {
	void Start () {
		Camera cam = Camera.main;
		Vector3 posWorld = new Vector3(0, 0, transform.position.z - cam.transform.position.z);
		posWorld = cam.ScreenToWorldPoint(posWorld);
		posWorld.y = transform.position.y;
		transform.position = posWorld;
	}
	
	void Update () {
	}
	
	public void Redraw() {
		foreach(Transform child in transform) {
			ModeBtn btn = child.GetComponent<ModeBtn>();
			btn.SetNormalTex();
		}
	}
}
