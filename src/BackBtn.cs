/*
 * Button whose press passes the back action to the MusicSelect component on the main camera.
 */
using UnityEngine;

public class BackBtn : GuiBtn {

	MusicSelect musicSelect;

	void Start () {
		base.Start();
		musicSelect = Camera.main.GetComponent<MusicSelect>();
	}

	protected override void HndlPress() {
		musicSelect.HndlBack();
	}
}
