/*
 * Reusable flash that is hidden at wake-up. DrawHit shows it opaque and restarts the timer, and
 * Update fades alpha linearly to zero over phase1end before hiding it again.
 */
using UnityEngine;

public class FadeOut : MonoBehaviour {
    public float phase1end = 0.2f;

    private Renderer ren;
    private float elap;
    private Color color = Color.white;

    void Awake() {
        ren = renderer;
        ren.enabled = false;
    }

    void Update() {
        if (ren.enabled) {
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
        // A call made mid-fade restarts from full alpha.
        elap = 0;
        color.a = 1;
        ren.material.color = color;
        ren.enabled = true;
    }
}
