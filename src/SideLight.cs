/*
 * Pulses the renderer's material alpha, rising from 0.3 toward 0.9 over 0.5 s and falling back
 * over 1.2 s, repeating forever; the goto jumps let a phase change apply a new alpha in the same
 * frame.
 */
using UnityEngine;

public class SideLight : MonoBehaviour {
	
	private Renderer ren;
	private int phase;
	private float elap;
	private Color color = new Color(1, 1, 1, 0.5f);
	private float phase1end = 0.5f;
	private float phase2end = 1.2f;
	
	void Start () {
		ren = transform.renderer;
		ren.material.color = color;
	
	}
	
	void Update () {
		elap += Time.deltaTime;
		switch (phase) {
		case 0:
			if (elap >= phase1end) {
				phase++;
				elap = 0;
				goto case 1;
			} else {
				// At elap 0.25, alpha is 0.3 + 0.6 * 0.25 / 0.5 = 0.6.
				color.a = 0.3f + 0.6f * elap / phase1end;
				ren.material.color = color;
			}
			break;
		case 1:
			if (elap >= phase2end) {
				phase = 0;
				elap = 0;
				goto case 0;
			} else {
				color.a = 0.9f - 0.6f * elap / phase2end;
				ren.material.color = color;
			}
			break;
		}
	
	}
}
