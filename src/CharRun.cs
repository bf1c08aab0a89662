/*
 * Holds booster and attack renderers and a booster emitter; its Start and Update are empty.
 */
using UnityEngine;

public class CharRun : MonoBehaviour {
	public Renderer renBooster;
	public Renderer renAttack;
	public ParticleEmitter emitterBooster;

	void Start () {
	
	}
	
	void Update () {
	
	}
}
