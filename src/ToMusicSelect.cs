using UnityEngine;

public class ToMusicSelect : MonoBehaviour {

	// Use this for initialization
	void Start () {
		Application.LoadLevelAsync("MusicSelect");
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
