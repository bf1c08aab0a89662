/*
 * Lane-mode button. A press sets Global.mLane to mLane, refreshes each sibling ModeBtn so that
 * those matching the new lane show texs[2] and the rest show texs[0], then notifies MusicSelect.
 * Whether presses are accepted depends on MusicSelect.CanUi.
 */
using UnityEngine;

public class ModeBtn : MeshBtn {
	public int mLane;
	MusicSelect musicSelect;

	void Start () {
		base.Start();
		GameObject camObj = Camera.main.gameObject;
		musicSelect = camObj.GetComponent<MusicSelect>();
	}
	
	public override void SetNormalTex() {
		if(Global.mLane == mLane) {
			texNormal = texs[2];
		} else {
			texNormal = texs[0];
		}
		ShowTex();
	}
	
	protected override void HndlPress() {
		Global.mLane = mLane;
		// Expects every child of the parent to carry a ModeBtn.
		foreach(Transform child in transform.parent) {
			ModeBtn btn = child.GetComponent<ModeBtn>();
			btn.SetNormalTex();
		}
		GameObject camObj = Camera.main.gameObject;
		MusicSelect musicSelect = camObj.GetComponent<MusicSelect>();
		musicSelect.HndlLaneSelect();
	}

	protected override bool IsEnabled() {
		return musicSelect.CanUi();
	}
}
