/*
 * Rotates the object about z by -20 degrees per second, independent of frame rate.
 */
using UnityEngine;

public class BorderPivot : MonoBehaviour {
    private Vector3 rotation = Vector3.zero;

	void Start () {
	
	}
	
	void Update () {
        rotation.z -= Time.deltaTime * 20;
        transform.eulerAngles = rotation;
	}
}
