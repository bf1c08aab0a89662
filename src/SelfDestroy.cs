/*
 * Destroys its object once no camera renders it.
 */
using UnityEngine;

public class SelfDestroy : MonoBehaviour {
	
	void Start () {
	}
	
	void Update () {
	}
	
	void OnBecameInvisible() {
		Destroy(gameObject);
	}
}
