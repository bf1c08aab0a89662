/*
 * Shows a combo count as a text mesh. SetValue sets the number and a colour per judge and starts
 * the animation, or hides the text for 0. Update slides the text 0.12 units into its rest position
 * over phase1end while alpha climbs from 0.1 to 0.4, then hides it after phase2end.
 */
using UnityEngine;

public class Combo : MonoBehaviour {
    public bool goUp;

    private TextMesh textMesh;
    private Transform form;
    private Color color;
    private Renderer ren;
    private Vector3 posOri;
    private int phase;
    private float elap;
    private Color colorCool = new Color(23/255.0f, 189/255.0f, 225/255.0f, 1);
    private Color colorGood = new Color(212/255.0f, 127/255.0f, 36/255.0f, 1);
    private float phase1end = 0.16f, phase2end = 0.16f;

    void Start() {
        ren = renderer;
        ren.enabled = false;
        textMesh = GetComponent<TextMesh>();
        form = transform;
        posOri = form.localPosition;
    }

    void Update() {
        if (ren.enabled) {
            elap += Time.deltaTime;

            switch(phase) {
                // 올라감
                case 0:
                    if (elap >= phase1end) {
                        form.localPosition = posOri;
                        elap = 0;
                        phase++;
                    } else {
                        float r = elap / phase1end;
                        Vector3 pos = posOri;
                        // With goUp the text starts below its rest spot and moves upward;
                        // otherwise it drops from above.
                        if (goUp) {
                            pos.y = posOri.y - 0.12f * (1 - r);
                        } else {
                            pos.y = posOri.y + 0.12f * (1 - r);
                        }
                        form.localPosition = pos;
                        // Halfway through, at r 0.5, alpha is 0.25.
                        color.a = 0.1f + 0.3f * r;
                        ren.material.color = color;
                    }
                    break;
                // FadeOut
                case 1:
                    // The text stays still at alpha 0.4 until phase2end passes.
                    if (elap >= phase2end) {
                        ren.enabled = false;
                    }
                    break;
            }
        }
    }

	public void SetValue(int value, int judge) {
        if (value == 0) {
            ren.enabled = false;
            return;
        }

		phase = 0;
		elap = 0;
		textMesh.text = value.ToString();
		// A judge of 1 picks colorGood; any other value picks colorCool.
		if (judge == 1) {
            color = colorGood;
        } else {
            color = colorCool;
        }
        color.a = 0.1f;
        ren.material.SetColor("_Color", color);
        ren.enabled = true;
	}
}
