/*
 * Runs a short-lived hit effect. Once Init has picked a colour and a random drift velocity for the
 * given type, Update fades the effect out, shrinks it and moves it over phase2end seconds, then
 * destroys its GameObject.
 */
using UnityEngine;

public class HitCircle : MonoBehaviour {
	private float phase1end = 0.2f;
	private float phase2end = 0.3f;
	private const float moveRate = 0.1f;
	public Color[] colors;
	private Renderer ren;
	private Transform form;
	private Vector3 scale;
	
	
	private Color color;
	private int phase = 0;
	private float elap = 0;

	float cx, cy;
	Vector3 pos;
	bool fInit = false;
	
	/// <summary>
	/// Must be called before anything animates, because Update returns until fInit is set, and
	/// colorIdx must be a valid index into colors. A type other than 1, 2 or 3 leaves cx and cy at
	/// zero, so the circle fades in place.
	/// </summary>
	public void Init(int type, int colorIdx) {
		color = colors[colorIdx];
		ren = renderer;
		ren.material.color = color;
		form = transform;
		scale = form.localScale;
		pos = form.localPosition;
		switch(type) {
		case 1:
			cx = Random.Range(-0.4f, 0.4f);
			cy = Random.Range(0.6f, 1f);
			break;
		case 2:
			cx = Random.Range(0.6f, 1f);
			cy = Random.Range(-0.4f, 0.4f);
			break;
		case 3:
			cx = Random.Range(-1f, -0.6f);
			cy = Random.Range(-0.4f, 0.4f);
			break;
		}
		fInit = true;
	}

	void Update () {
		if(!fInit) {
			return;
		}
		elap += Time.deltaTime;
		
		switch(phase) {
		case 0:
			if(elap >= phase2end) {
				DestroyObject(gameObject);
			} else {
				// t runs from 0 to 1 over 0.3 s, so at t = 0.5 alpha is 0.5 and the scale is 0.9
				// of the starting scale.
				float t = elap / phase2end;
				color.a = 1f - t;
				ren.material.color = color;
				form.localScale = scale * (1.1f - 0.4f * t);
				pos.x += cx * Time.deltaTime;
				pos.y += cy * Time.deltaTime;
				form.localPosition = pos; 
			}
			break;
		}
	}
}
