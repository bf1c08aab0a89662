/*
 * Expanding, fading particle. It detaches from its parent, then over 0.3 s grows to double scale,
 * fades to transparent and moves by dir times 5 per second before destroying itself.
 */
using UnityEngine;

public class LinePop : MonoBehaviour {
	private float phase1end = 0.3f;
	private Color color = new Color(200f/255f, 200f/255f, 200f/255f, 1f);

	private Transform form;
	private Renderer ren;
	private Vector3 scale;
	private float elap = 0;
	public Vector3 dir = new Vector3(0f,0f,0f);

	void Start () {
		form = transform;
		ren = renderer;
		// After detaching, the effect no longer follows the parent, and localPosition acts as the
		// world position.
		transform.parent = null;
		scale = form.localScale;
		ren.material.color = color;
	}
	
	void Update () {
		elap += Time.deltaTime;
		if(elap >= phase1end) {
			DestroyObject(gameObject);
		} else {
			form.localScale = scale * (1f + elap / phase1end);
			color.a = 1f - elap / phase1end;
			ren.material.color = color;
			form.localPosition += dir * Time.deltaTime * 5f;
		}
	}
}
