/*
 * Drives a lane board's highlight, which rests at 0.1 alpha. Draw either flashes the board and
 * fades it back, or holds it opaque in fever mode. HndlTouch counts touches to show or fade the
 * linked BoardHit overlay.
 */
using UnityEngine;

public class Board : MonoBehaviour {
    private const float phase1end = 0.2f;
	public int track;
    public BoardHit boardHit;
	
    private int touchCount;
	private Renderer ren;
    private int phase = -1;
	private float elap;
    private Color color = new Color(1, 1, 1, 1);

	void Awake() {
		ren = renderer;
	}
	
	void Start() {
        DrawNormal();
	}
	
	void Update() {
        if (phase >= 0) {
            elap += Time.deltaTime;
            if (elap >= phase1end) {
                phase = -1;
                DrawNormal();
            } else {
                // Alpha falls from 1 toward 0.1 over phase1end; at elap 0.1 it is 0.55.
                color.a = 1 - 0.9f * elap / phase1end;
                ren.material.color = color;
            }
		}
	}

	void HndlTouch(bool on) {
        // The overlay stays lit while at least one touch is still counted.
        touchCount += on ? 1 : -1;

        if (touchCount > 0) {
            boardHit.DrawHit();
        } else {
            boardHit.DrawFade();
        }
	}

    public void Draw() {
        if (Global.isFever) {
            color.a = 1;
            ren.material.color = color;
        } else {
            phase = 0;
            elap = 0;
        }
    }

    void DrawNormal() {
        color.a = 0.1f;
        ren.material.color = color;
    }
}
