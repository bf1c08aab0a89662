/*
 * Failure screen built on BgBase. Starting it clears the global audio clip and notes. OnGUI draws
 * the background and two buttons that both load MusicLoading, and they differ only in the
 * playScene flag they set.
 */
using UnityEngine;

public class Failure : BgBase {
    public Texture2D texBg;
    public GUIStyle[] btns;

    new void Start() {
        base.Start();
        Global.mAudioClip = null;
        Global.mNotes = null;
    }

    new void Update() {
        base.Update();
    }

    void OnGUI() {
        Rect rect = new Rect(0, 0, scrWidth, scrHeight);
        GUI.DrawTexture(rect, texBg);

        float posX;
        // Buttons sit about two thirds of the way down the screen and are centred at one third and
        // two thirds of its width. Each is sized as its texture times scrRatio.
        float posY = scrHeight / 3 * 2;
        Vector2 size;
        Texture2D tex = btns[0].normal.background;

        size.x = tex.width * scrRatio;
        size.y = tex.height * scrRatio;
        posX = scrWidth / 3 - size.x / 2;
        rect = new Rect(posX, posY, size.x, size.y);
        if (GUI.Button(rect, string.Empty, btns[0])) {
            PlayUi();
            MusicLoading.playScene = false;
            Application.LoadLevel("MusicLoading");
        }

        tex = btns[1].normal.background;
        size.x = tex.width * scrRatio;
        size.y = tex.height * scrRatio;
        posX = scrWidth / 3 * 2 - size.x / 2;
        rect = new Rect(posX, posY, size.x, size.y);

        if (GUI.Button(rect, string.Empty, btns[1])) {
            PlayUi();
            MusicLoading.playScene = true;
            Application.LoadLevel("MusicLoading");
        }
    }
}
