/*
 * Shows a GUITexture from texLanes at index Global.mLane - 4 when that value is 4 or more and
 * hides it otherwise, refreshing only when the value changes.
 */
using UnityEngine;

public class LaneSelect : MonoBehaviour {
	public Texture2D[] texLanes;
	private int mLane = 1;

	void Start () {
		Refresh();
	}
	
	void Update () {
		if(mLane != Global.mLane) {
			mLane = Global.mLane;
			Refresh();
		}
	}
	
	void Refresh() {
		if(mLane >= 4) {
			guiTexture.texture = texLanes[mLane - 4];
			guiTexture.enabled = true;
		} else {
			guiTexture.enabled = false;
		}
	}
}
