/*
 * Scales the GUI texture once at wake-up so it fills the screen at its own aspect ratio,
 * overflowing along one axis.
 */
using UnityEngine;

public class BgRight : MonoBehaviour {
	void Awake() {
            Texture bg = guiTexture.texture;
            
            float s_ratio = (float)Screen.width / (float)Screen.height;
            float t_ratio = (float)bg.width / (float)bg.height;
            
            Vector3 v3;
            // A wider screen stretches y: a 16:9 screen with a 4:3 texture gives a y scale of
            // 1.33.
            if(s_ratio > t_ratio) {
                v3 = new Vector3(1.0f, s_ratio / t_ratio, 1.0f);
            } else {
                v3 = new Vector3(t_ratio / s_ratio, 1.0f, 1.0f);
            }
            transform.localScale = v3;
    }
	
	void Update() {
	
	}
}
