/*
 * Flashes the line on a hit: DrawHit restarts a 0.5 s fade in Update that takes alpha from 1.0
 * back to its resting 0.8, after which the line idles at phase -1.
 */
using UnityEngine;

public class JudgeLine : MonoBehaviour {
	private Renderer ren;
	private float elap = 0;
	private int phase = -1;
	private float phase1end = 0.5f;
	private Color color = Color.white;

	void Awake () {
		ren = renderer;
		color.a = 0.8f;
		ren.material.color = color;
	}

	void Update () {
		if(phase >= 0) {
			elap += Time.deltaTime;
			switch(phase) {
			case 0:
				if(elap >= phase1end) {
					color.a = 0.8f;
					ren.material.color = color;
					phase = -1;
				} else {
					color.a = 0.8f + 0.2f * (1 - elap / phase1end);
					ren.material.color = color;
				}
				break;
			}
		}
	}
	
	public void DrawHit() {
		elap = 0;
		phase = 0;
	}
	
}
