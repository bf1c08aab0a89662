/*
 * Scrolls a stage backdrop. Start applies the bg and ambient textures chosen by Global.stageIdx.
 * Update spawns prefab copies under this transform at random heights and depths, each with a
 * random texture from that stage's obj list, while sliding the whole rig along x.
 */
using UnityEngine;


public class BgRun : MonoBehaviour {

	[System.Serializable]
	public class BgTex {
		public Texture2D bg;
		public Texture2D ambi;
		public Texture2D[] obj;
	}

	public float xPos;
	public float yPos = 10;
	public float zPos = 10;
	public float speed = 1;
	public float freq = 1;

	public Transform prefab;
	public Renderer bgBg;
	public Renderer bgAmbi;
	public BgTex[] bgtexs;

	float elapsed = 0f;


	void Start () {
		var texs = bgtexs[Global.stageIdx];
		bgBg.material.mainTexture = texs.bg;
		bgAmbi.material.mainTexture = texs.ambi;
	}
	
	void Update () {
		elapsed += Time.deltaTime;
		if (elapsed >= freq) {
			// Resetting to a random point in [0, freq) rather than zero makes the gap before the
			// next spawn vary between 0 and freq seconds.
			elapsed = Random.Range(0, freq);
			var pos = new Vector3(xPos, Random.Range(-yPos,yPos), Random.Range(-zPos,zPos));
			var rot = transform.rotation;
			rot *= Quaternion.Euler(0, 180, 0);

			Transform bgObj = Instantiate(prefab, pos, rot) as Transform;
			var texs = bgtexs[Global.stageIdx].obj;
			bgObj.renderer.material.mainTexture = texs[Random.Range(0, texs.Length)];
			bgObj.parent = transform;
			bgObj.localPosition = pos;
		}

		var pos2 = transform.position;
		var dist = Time.deltaTime * speed;
		// xPos moves opposite to the rig, so new spawns keep the same offset in world x while
		// earlier children ride along with the rig.
		xPos -= dist;
		pos2.x += dist;
		transform.position = pos2;
	}
}
