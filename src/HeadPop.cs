/*
 * Detaches itself from its parent at start, fades its material in over phase1end and out over
 * phase2end, then destroys its object.
 */
using UnityEngine;

public class HeadPop : MonoBehaviour {
    private const float phase1end = 0.1f, phase2end = 0.3f;
    private Renderer ren;
    private int phase;
    private float elap;
    private Color color = new Color(1, 1, 1, 0);

    void Start() {
        // Unparenting keeps the object at its world position instead of letting it follow the
        // parent.
        transform.parent = null;
        ren = renderer;
        ren.material.color = color;
    }

    void Update() {
        elap += Time.deltaTime;

        switch (phase) {
            // FadeIn
            case 0:
                if (elap >= phase1end) {
                    // Resetting elap times the fade-out from its own start, giving 0.1 s in and
                    // then 0.3 s out.
                    elap = 0;
                    phase++;
                    color.a = 1.0f;
                    ren.material.color = color;
                } else {
                    color.a = elap / phase1end;
                    ren.material.color = color;
                }
                break;
            // FadeOut
            case 1:
                if (elap >= phase2end) {
                    DestroyObject(gameObject);
                } else {
                    color.a = 1.0f - elap / phase2end;
                    ren.material.color = color;
                }
                break;
        }
    }
}
