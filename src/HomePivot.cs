/*
 * Places this object once at start near the screen's top-left corner. It projects the screen point
 * (0, Screen.height) at this object's depth, then moves it 0.3 units right and 0.3 units down.
 */
using UnityEngine;

public class HomePivot : MonoBehaviour {
	public Camera cameraToUse;
	void Start () {
		Vector3 posScreen = new Vector3(0, Screen.height, transform.position.z - cameraToUse.transform.position.z);
		Vector3 posWorld = cameraToUse.ScreenToWorldPoint(posScreen);
		posWorld.x += 0.3f;
		posWorld.y += -0.3f;
		transform.position = posWorld;
	}
	
	void Update () {
	}
}
