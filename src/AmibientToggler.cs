/*
 * Fades the alpha of the renderer's second material down to 0 and back up to 1, reversing
 * direction at each limit.
 */
using UnityEngine;

public class AmibientToggler : MonoBehaviour {
	/// <summary>
	/// The phase, onoff.
	/// </summary>
	bool phase;
	Color color;
	Material mat;
	/// <summary>
	/// Alpha change per second, so one full fade takes two seconds.
	/// </summary>
	float toggleSpeed = 0.5f;
	void Start() {
		mat = renderer.materials[1];
		color = mat.color;
	}
	void Update() {
		if (phase) {
			color.a += Time.deltaTime * toggleSpeed;
			if (color.a >= 1) { color.a = 1; phase = false; }
		} else {
			color.a -= Time.deltaTime * toggleSpeed;
			if (color.a <= 0) { color.a = 0; phase = true; }
		}
		mat.color = color;
	}
}
