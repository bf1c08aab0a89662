/*
 * Cycles the renderer's main texture through the textures array, one frame per delay seconds,
 * while the renderer is enabled.
 */
using UnityEngine;

public class PlaySprite : MonoBehaviour {

	public Texture2D[] textures;
	public float delay = 0.1f;

	int idx = 0;
	float frameTimer = 0;

	void Start() {

	}

	void Update() {
		if (!renderer.enabled) return;
		frameTimer += Time.deltaTime;
		if (frameTimer >= delay) {
			frameTimer = 0;
			// Wraps to the first frame after the last; the first swap shows textures[1], not
			// textures[0].
			if (++idx >= textures.Length) idx = 0;
			renderer.material.mainTexture = textures[idx];
		}
	}
}
