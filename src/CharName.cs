/*
 * Shows the name texture that matches MusicSelect's mMode on the main camera, and swaps the
 * texture only when the mode changes.
 */
using UnityEngine;

public class CharName : MonoBehaviour {
    public Texture2D[] names;

    private MusicSelect musicSelect;
    private Renderer ren;
    private int idx = -1;

    void Start() {
        ren = renderer;
        musicSelect = Camera.main.GetComponent<MusicSelect>();
    }

    void Update() {
        if (idx != musicSelect.mMode) {
            idx = musicSelect.mMode;
            ren.material.mainTexture = names[idx];
        }
    }
}
