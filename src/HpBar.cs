/*
 * Shows a value by shifting the mesh's texture coordinates, using the UVs saved in Awake as the
 * base for every SetValue call.
 */
using UnityEngine;

public class HpBar : MonoBehaviour {

	private MeshFilter thisMeshFilter;
	private Vector2[] uvSave;

	void Awake () {
		thisMeshFilter = (MeshFilter)GetComponent("MeshFilter");
		Mesh thisMesh = thisMeshFilter.mesh;
		
		uvSave = thisMesh.uv;
	}

	void Start () {
	
	}
	
	void Update () {
		
	}
	
	/// <summary>
	/// Each v is halved and offset by value/2, so value 0 maps v 0..1 to 0..0.5 and value 1 maps it
	/// to 0.5..1.
	/// </summary>
	public void SetValue(float value) {
		Vector2[] newUV = new Vector2[uvSave.Length];
		for(int i=0; i < newUV.Length; i++) {
			newUV[i] = new Vector2(uvSave[i].x, uvSave[i].y / 2f + value / 2f);
		}
		thisMeshFilter.mesh.uv = newUV;
	}
}
