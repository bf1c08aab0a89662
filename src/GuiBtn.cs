/*
 * Touch button on a GUI texture. It shows texs[1] while a touch is held on it and texs[0]
 * otherwise, and a touch that ends or is cancelled over it calls HndlPress. When IsEnabled returns
 * false, Update does nothing and the current texture stays.
 */
using UnityEngine;

public class GuiBtn : MonoBehaviour {
    public Texture2D[] texs;

    private GUITexture theGui;
    private Camera theCamera;
    private bool fOn;

    protected void Start() {
        theGui = guiTexture;
        theCamera = Camera.main;
    }

    void Update() {
        if (!IsEnabled()) {
            return;
        }

        bool on = false;
        Touch[] touches = Input.touches;
        foreach (Touch t in touches) {
            if (theGui.HitTest(t.position, theCamera)) {
                if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) {
                    HndlPress();
                } else {
                    on = true;
                    break;
                }
            }
        }

        // The texture is swapped only when the held state changes.
        if (on != fOn) {
            fOn = on;
            theGui.texture = texs[fOn ? 1 : 0];
        }
    }

    protected virtual void HndlPress() {
    }

    protected virtual bool IsEnabled() {
        return true;
    }
}
