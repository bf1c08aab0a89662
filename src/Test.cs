/*
 * At start, sets every animation state of the attached Animation component to loop.
 */
using UnityEngine;

public class Test : MonoBehaviour {
	public Renderer testRen;
	public Texture2D testTex;
	
	void Start () {
		foreach(AnimationState a in animation) {
			a.wrapMode = WrapMode.Loop;
		}

	}
	
	void Update () {
	}
}
