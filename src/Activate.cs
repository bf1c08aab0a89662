using UnityEngine;

public class Activate : MonoBehaviour {

	// Use this for initialization
	void Start () {
		// Shows the GUI texture on start; nothing else changes it.
		guiTexture.enabled = true;
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
