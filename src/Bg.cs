using UnityEngine;

/// <summary>
/// Bg.
/// </summary>
public class Bg : MonoBehaviour {

	// Use this for initialization
	void Start () {
		var bgTex = Global.mBgImage;
		if (bgTex != null) {
			guiTexture.texture = bgTex;
			var screenRatio = (float)Screen.width / Screen.height;
			var imgRatio = (float)bgTex.width / bgTex.height;
			Vector3 scale;
			if (screenRatio > imgRatio) {
				scale = new Vector3(1, screenRatio / imgRatio, 1);
			} else {
				scale = new Vector3(imgRatio / screenRatio, 1, 1);
			}
			transform.localScale = scale;
		}
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
