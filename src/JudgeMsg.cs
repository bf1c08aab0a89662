/*
 * Plays one judgement message as a texture animation. ShowMsg picks type n, Update steps through
 * that type's frames while sliding the object up into place, then it holds the last frame and
 * hides the renderer.
 */
using UnityEngine;

public class JudgeMsg : MonoBehaviour {
	const float phase1end = 0.16f;
	const float phase2end = 0.16f;
	public Texture2D[] texs;
	private int set_size = 5;
	private Renderer ren;
	private Transform form;
	private int type;
	private Vector3 posOri;
	
	private int phase = 0;
	private float elap = 0;
	private float texIntv;

	// Use this for initialization
	void Start () {
		ren = renderer;
		ren.enabled = false;
		form = transform;
		texIntv = phase1end / set_size;
		posOri = form.localPosition;
	}
	
	// Update is called once per frame
	void Update () {
		if(ren.enabled) {
			elap += Time.deltaTime;
			switch(phase) {
			case 0:
				if(elap >= phase1end) {
					form.localPosition = posOri;
					// texs is laid out in blocks of set_size frames per type, so type 2 uses
					// indices 10 to 14.
					ren.material.mainTexture = texs[set_size * type + set_size - 1];
					elap = 0f;
					phase++;
				} else {
					Vector3 pos = posOri;
					pos.y = posOri.y - 0.12f * (1f - elap / phase1end);
					form.localPosition = pos;
					// The frame index rises every texIntv = 0.032 s, and because elap stays below
					// phase1end the index never exceeds 4.
					ren.material.mainTexture = texs[set_size * type + (int)(elap / texIntv)];
				}
				break;
			case 1:
				if(elap >= phase2end) {
					ren.enabled = false;
				}
				break;
			}
		}
	}
	
	public void ShowMsg(int n) {
		phase = 0;
		elap = 0;
		type = n;
		ren.material.mainTexture = texs[set_size * type];
		ren.enabled = true;
	}
}
