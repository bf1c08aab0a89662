/*
 * Turns a mesh into a touch button by raycasting each touch from cameraToUse. dicFingers holds
 * each finger that began on the button and whether it is over it now; the pressed texture texs[1]
 * shows while any of them is. When a tracked finger ends or is cancelled, HndlPress runs wherever
 * it lifted. Subclasses can override HndlPress, IsEnabled and SetNormalTex.
 */
using UnityEngine;
using System.Collections.Generic;

public class MeshBtn : MonoBehaviour {
	public Texture2D[] texs;
	protected Texture2D texNormal;
	private Renderer ren;
	public Camera cameraToUse;
	
	private Dictionary<int, bool> dicFingers = new Dictionary<int, bool>();

	void Awake () {
		ren = renderer;
		// Setting the texture in Awake means the button shows texNormal before any Start runs.
		SetNormalTex();
	}

	protected void Start () {
	}
	
	protected void Update () {
		if(!IsEnabled()) {
			return;
		}
		Touch[] touches = Input.touches;
		foreach(Touch t in touches) {
			bool bOn = false;
			RaycastHit hit;
			Ray ray = cameraToUse.ScreenPointToRay(t.position);
			if(Physics.Raycast(ray.origin, ray.direction * 10f, out hit)) {
				if(hit.transform == transform) {
					bOn = true;
				}
			}
			
			if(t.phase == TouchPhase.Began) {
				if(bOn) {
					dicFingers[t.fingerId] = bOn;
					ShowTex();
				}
			} else if(t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) {
				if(dicFingers.ContainsKey(t.fingerId)) {
					dicFingers.Remove(t.fingerId);
					HndlPress();
					ShowTex();
				}
			} else {
				// A tracked finger sliding off the button stays tracked but stops counting as
				// pressed, so the normal texture returns until it slides back on.
				if(dicFingers.ContainsKey(t.fingerId)) {
					dicFingers[t.fingerId] = bOn;					
					ShowTex();
				}
			}
		}
	}
	
	public virtual void SetNormalTex() {
		texNormal = texs[0];
		ShowTex();
	}
	
	protected virtual void HndlPress() {
	}
	
	protected void ShowTex() {
		bool bOn = false;
		foreach(KeyValuePair<int, bool> kvp in dicFingers) {
			if(kvp.Value) {
				bOn = true;
				break;
			}
		}
		
		ren.material.mainTexture = bOn ? texs[1] : texNormal;
	}
	
	protected virtual bool IsEnabled() {
		return true;
	}
}
