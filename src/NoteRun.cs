/*
 * Draws one note out of particles. Draw lays a trail of Line particles back along -x; for swipes
 * the trail first curves through a Bezier to the lane above or below. It then adds a head particle
 * for touch notes and an Indi marker for swipes. RunningRun sets the type, swipe and touch flags
 * before calling Draw, and calls DrawHit later to clear the head and the marker.
 */
using UnityEngine;

/// <summary>
/// noteRun，只是画个note而已
/// </summary>
public class NoteRun : MonoBehaviour {

	public static float speed = 1;
	public const char TypeNormal = '0';
	public const char TypeSkill = '1';
	public const char TypeLong = '4';
	public const char TypeUp = '6';
	public const char TypeDown = '5';

	public int fingerId = -1;
	public bool beginTouch = false;
	public bool needTouch = false;
	public int swipeDirection = 0;
	public float timeNote;
	public char type;
	public Texture2D texUp;
	public Texture2D texLong;
	public Texture2D texLong2;

	public bool levelHndled;
	public NoteGroupRun noteGroup;
	
	
	static float gapParticle = 2;
	static Perlin noise = new Perlin();
	public static float scale = 0.1f;
		
	public void Draw() {
		// note
		float width = 0;
		Vector3 orig = Vector3.zero;
		Vector3 dest = orig;
		if (swipeDirection != 0) {
			dest.x -= RunningRun.tickLength;
			if (swipeDirection > 0) dest.y += RunningRun.swipeLength;
			else dest.y -= RunningRun.swipeLength;
			// The swipe length is the straight diagonal scaled by 1.6. With tickLength 6 and
			// swipeLength 7, that is 9.22 * 1.6 = 14.75, which gives Mathf.RoundToInt(7.38) = 7
			// particles at gap 2.
			width = Vector3.Distance(orig, dest) * 1.6f;
		} else {
			width = RunningRun.tickLength;
		}

		Transform tr = transform.Find("Line");
		ParticleEmitter pe = tr.particleEmitter;
		int particleNum = Mathf.RoundToInt(width / gapParticle);
		pe.Emit(particleNum);
		var ps = pe.particles;
		var lps = ps.Length;
		var ipb = 0;
		if (swipeDirection != 0) {
			var bezier = new Bezier(orig, new Vector3(-RunningRun.tickLength, 0, 0), new Vector3(+RunningRun.tickLength, 0, 0), dest);
			var bezierWidth = Vector3.Distance(orig, dest) * 1.6f;
			var bezierGapParticle = bezierWidth / gapParticle;
			// The first slots follow the curve at t = ipb / bezierGapParticle. The remaining
			// particles continue straight from dest in steps of gapParticle.
			for( ; ipb < bezierGapParticle && ipb < lps; ipb++) {
				ps[ipb].position = bezier.GetPointAtTime(ipb/bezierGapParticle);
			}
			orig = dest;
		}
		
		for(var ipa = ipb ; ipa < lps; ipa++) {
			ps[ipa].position = orig;
			orig.x -= gapParticle;
		}
		pe.particles = ps;

		// A long note that starts its group gets texLong, and later long notes in the same group
		// get texLong2. Any touch note also gets a single head particle at its origin.
		if (beginTouch || needTouch) {
			if (needTouch) {
				if (beginTouch) {
					renderer.material.mainTexture = texLong;
				} else {
					renderer.material.mainTexture = texLong2;
				}
			}
			pe = particleEmitter;
			pe.Emit(1);
			ps = pe.particles;
			ps[0].position = Vector3.zero;
			pe.particles = ps;
		}

		if (swipeDirection != 0) {
			tr = transform.Find("Indi");
			if (swipeDirection > 0) {
				tr.renderer.material.mainTexture = texUp;
			}
			pe = tr.particleEmitter;
			pe.Emit(1);
			ps = pe.particles;
			ps[0].position = new Vector3(0, 0, -4);
			pe.particles = ps;
		}
	}

	void Start () {
	}
	
	public static void Spark(float amount) {
		scale += amount;
		if (scale > 10) scale = 10;
	}

	public void DrawMiss() {
	}
	
	/// <summary>
	/// Clears only the head particle and, for swipes, the Indi marker. The Line trail stays.
	/// </summary>
	public void DrawHit() {
		ParticleEmitter pe = particleEmitter;
		pe.ClearParticles();
		if (swipeDirection != 0) {
			pe = transform.Find("Indi").particleEmitter;
			pe.ClearParticles();
		}
	}
}
