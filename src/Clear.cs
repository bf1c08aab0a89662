/*
 * Transit scene: drops the loaded song audio and notes, then loads nextScene. A return to
 * MusicSelect is routed through MusicLoading with playScene cleared.
 */
using UnityEngine;

public class Clear : MonoBehaviour {
    public static string nextScene;

    void Start() {
        Global.mAudioClip = null;
        Global.mNotes = null;

        if (nextScene == "MusicSelect") {
            MusicLoading.playScene = false;
            nextScene = "MusicLoading";
        }

        Application.LoadLevel(nextScene);
    }
}
