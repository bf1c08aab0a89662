/*
 * Fades the material from opaque to clear over phase1end seconds from wake-up, then destroys the
 * object; at 0.1 of 0.2 seconds, alpha is 0.5.
 */
using UnityEngine;

public class FadeDestroy : MonoBehaviour {
    public float phase1end = 0.2f;

    private Renderer ren;
    private float elap;
    private Color color = Color.white;

    void Awake() {
        ren = renderer;
    }

    void Update() {
        elap += Time.deltaTime;
        if (elap >= phase1end) {
            DestroyObject(gameObject);
        } else {
            color.a = 1 - elap / phase1end;
            ren.material.color = color;
        }
    }
}
