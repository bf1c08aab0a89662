/*
 * Shared base for menu-style screens. Start records the screen's long and short sides and spawns
 * an optional background prefab. Update quits on Escape. Subclasses call DisplayLoading from their
 * GUI pass, and PlayUi or PlayUiBack for click sounds. Subclasses that hide Start or Update must
 * call the base versions, or the screen sizes stay zero.
 */
using UnityEngine;

public class BgBase : MonoBehaviour {
    public Transform preBg;
    public Transform[] preBubbles;
    public bool enableBubbleTouch = true;
    public Texture2D[] texLoadings;
    public bool quitOnEsc = true;
    public AudioClip acUi;
    public AudioClip acUiBack;

    protected float scrWidth, scrHeight, scrRatio;
    protected float txtRatio = 1.0f;
	
	private float delay;
    private int idxLoading;

    protected void Start() {
        scrWidth = Mathf.Max(Screen.width, Screen.height);
        scrHeight = Mathf.Min(Screen.width, Screen.height);
        // Scale factor against an 800-pixel-wide layout; on a 1600-wide screen, textures are drawn
        // at twice their size.
        scrRatio = scrWidth / 800.0f;

        if (preBg != null) {
            Instantiate(preBg);
        }
    }

    protected void Update() {
        if (quitOnEsc && Input.GetKey(KeyCode.Escape)) {
            Application.Quit();
        }
    }

    protected void DisplayLoading() {
        Texture2D tex = texLoadings[idxLoading];
        Vector2 size;
        size.x = tex.width * scrRatio;
        size.y = tex.height * scrRatio;
        GUI.DrawTexture(new Rect(scrWidth / 2.0f - size.x / 2, scrHeight / 2.0f - size.y / 2, size.x, size.y), tex);
        // Moves on one frame per call, so the animation speed follows how often the caller draws;
        // it wraps to zero after the last texture.
        idxLoading++;

        if (idxLoading >= texLoadings.Length) {
            idxLoading = 0;
        }
    }

    protected void PlayUi() {
        if (acUi != null) {
            audio.PlayOneShot(acUi);
        }
    }

    protected void PlayUiBack() {
        if (acUiBack != null) {
            audio.PlayOneShot(acUiBack);
        }
    }
}
