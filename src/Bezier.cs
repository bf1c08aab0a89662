using UnityEngine;

/// <summary>
/// Cubic Bézier curve from p0 to p3. p1 and p2 are handles relative to their ends (control points p0+p1 and
/// p3+p2), as NoteRun passes them: the curve leaves orig along -x and reaches dest along -x, an S-curve.
/// </summary>
public class Bezier {
	public Vector3 p0;
	public Vector3 p1;
	public Vector3 p2;
	public Vector3 p3;

	public Bezier(Vector3 v0, Vector3 v1, Vector3 v2, Vector3 v3) {
		p0 = v0;
		p1 = v1;
		p2 = v2;
		p3 = v3;
	}

	public Vector3 GetPointAtTime(float t) {
		Vector3 c1 = p0 + p1;
		Vector3 c2 = p3 + p2;
		float u = 1 - t;
		return p0 * (u * u * u) + c1 * (3 * u * u * t) + c2 * (3 * u * t * t) + p3 * (t * t * t);
	}
}
