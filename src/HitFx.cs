/*
 * Animates a hit effect on this object's renderer, starting on a random texture from texs. In long
 * mode it loops through texs, advancing one texture every 0.5 / texs.Length seconds, so a full
 * cycle takes half a second. Otherwise it fades out and grows from 0.8 to 1.0 of its scale over
 * 0.3 seconds, then destroys itself.
 */
using UnityEngine;

public class HitFx : MonoBehaviour {
	public Texture2D[] texs;
	public bool longMode = true;
	private Renderer ren;
	private Transform form;
	int idx = 0;
	float elap = 0;
	float phase1end;
	Vector3 scale;
	Color color = new Color(1f,1f,1f,1f);

	void Start () {
		ren = renderer;
		if(longMode) phase1end = 0.5f / texs.Length;
		else {
			phase1end = 0.3f;
			form = transform;
			scale = transform.localScale;
			form.localScale = scale * 0.8f;
		}
		idx = Random.Range(0, texs.Length);
		ren.material.mainTexture = texs[idx];
		
	}
	
	void Update () {
		elap += Time.deltaTime;
		if(longMode) {
			if(elap >= phase1end) {
				elap = 0f;
				idx++;
				if(idx >= texs.Length) idx = 0;
				ren.material.mainTexture = texs[idx];
			}
		} else {
			if(elap >= phase1end) {
				DestroyObject(gameObject);
			} else {
				// t runs from 0 to 1 over the effect; at elap 0.15, t is 0.5, giving alpha 0.5 and
				// scale 0.9 of the original.
				float t = elap / phase1end;
				color.a = 1f - t;
				ren.material.color = color;
				form.localScale = scale * (0.8f + 0.2f * t);
			}
		}
	}
}
