/*
 * Cycles the renderer's texture through texs, advancing every 0.15 seconds and wrapping back to
 * the first.
 */
using UnityEngine;

public class TexToggler : MonoBehaviour {


	public Texture2D[] texs;

	Renderer ren;
	int idx = 0;

	float elap = 0;
	float phase1end = 0.15f;

	void Start () {
		ren = renderer;
		ren.material.mainTexture = texs[idx];
	}
	
	void Update () {
		elap += Time.deltaTime;
		if (elap >= phase1end) {
			elap = 0;
			if (++idx >= texs.Length) idx = 0;
			ren.material.mainTexture = texs[idx];
		}

	}
}
