/*
 * Button that, when pressed, passes control to HndlBack on the MusicSelect component of the main
 * camera.
 */
using UnityEngine;

public class HomeBtn : MeshBtn {
	MusicSelect musicSelect;
	
	void Start () {
		base.Start();
		GameObject camObj = Camera.main.gameObject;
		musicSelect = camObj.GetComponent<MusicSelect>();
	}
	
	protected override void HndlPress() {
		musicSelect.HndlBack();
	}
}
