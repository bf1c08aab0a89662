/*
 * Number display that pulses when the value changes. SetValue starts two 0.1 s steps in Update:
 * first the old text grows to 1.2x scale and full opacity, then the new number appears and shrinks
 * back to normal scale at 0.8 alpha.
 */
using UnityEngine;

public class MultiNum : MonoBehaviour {
	
	const float phase1end = 0.1f;
	const float phase2end = 0.1f;
	public int num;

	private Transform form;
	private Renderer ren;
	private TextMesh meshText;
	private float elap = 0;
	private Vector3 scale;
	private int phase = -1;
	private Color color = new Color(1f, 1f, 1f, 0.8f);
	
	void Awake() {
		form = transform;
		ren = renderer;
		meshText = GetComponent<TextMesh>();
		scale = form.localScale;
	}

	void Start () {
		ren.material.color = color;
	}
	
	void Update () {
		if(phase >= 0) {
			elap += Time.deltaTime;
			switch(phase) {
			case 0:
				if(elap >= phase1end) {
					meshText.text = num.ToString();
					phase++;
					elap = 0f;
				} else {
					form.localScale = scale * (1f + 0.2f * elap / phase1end);
					color.a = 0.8f + 0.2f * elap / phase1end;
					ren.material.color = color;
				}
				break;
			case 1:
				if(elap >= phase1end) {
					phase = -1;
					form.localScale = scale;
					color.a = 0.8f;
					ren.material.color = color;
				} else {
					form.localScale = scale * (1f + 0.2f * (1f - elap / phase1end));
					color.a = 0.8f + 0.2f * (1f - elap / phase1end);
					ren.material.color = color;
				}
				break;
			}
		}
    }
    
    /// <summary>
    /// The text is set from num before num is replaced, so the old value shows during the grow step
    /// and the new value appears only when phase 0 ends.
    /// </summary>
    public void SetValue(int value) {
		phase = 0;
		elap = 0;
		meshText.text = num.ToString();
		num = value;    
    }
    
    /// <summary>
    /// Shows the number at once, with no animation.
    /// </summary>
    public void SetInitValue(int value) {
		num = value;
		meshText.text = num.ToString();    
    }
}
