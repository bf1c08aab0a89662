/*
 * Overlay that is hidden at wake-up. DrawHit shows it opaque and holds it while hit is set, and
 * DrawFade clears hit so Update fades it out over phase1end and then hides it.
 */
using UnityEngine;

public class BoardHit : MonoBehaviour {
    private Renderer ren;
    private bool hit;
    private float elap;
    private Color color = Color.white;
    private float phase1end = 0.2f;

    void Awake() {
        ren = renderer;
        ren.enabled = false;
    }

    void Update() {
        if (ren.enabled && !hit) {
            elap += Time.deltaTime;
            if (elap >= phase1end) {
                ren.enabled = false;
            } else {
                color.a = 1 - elap / phase1end;
                ren.material.color = color;
            }
        }
    }

    public void DrawHit() {
        hit = true;
        color.a = 1;
        ren.material.color = color;
        ren.enabled = true;
    }

    public void DrawFade() {
        // Resetting elap makes the fade start from full alpha.
        elap = 0;
        hit = false;
    }
}
