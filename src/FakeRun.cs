/*
 * Loops the object along local x to amount every speed seconds, linearly, using iTween.
 */
using UnityEngine;

public class FakeRun : MonoBehaviour {
	public float speed = 1;
	public float amount = 2;
	
	void Start () {
		iTween.MoveTo(gameObject, iTween.Hash("x",amount, "time",speed, "looptype", iTween.LoopType.loop, "easetype", iTween.EaseType.linear, "islocal", true));
	}
	
	void Update () {
	
	}
}
