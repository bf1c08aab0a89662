// Stand-in for the iTween add-on (tweening library): MoveTo, ScaleFrom, FadeFrom and ValueTo, run frame by frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class iTween : MonoBehaviour {
	public enum EaseType { linear, spring, easeOutCubic, easeOutExpo }
	public enum LoopType { none, loop }
	enum Kind { MoveTo, ScaleFrom, FadeFrom, ValueTo }

	static readonly List<iTween> moves = new List<iTween>();	// running MoveTo tweens

	bool configured, started, done, loop, isLocal;
	Kind kind;
	EaseType easeType = EaseType.easeOutExpo;	// iTween's default
	float time = 1, delay, waited, elapsed;
	Vector3 fromV, toV;	// position or scale
	float fromF, toF;	// alpha or value
	string onUpdate;

	public static Hashtable Hash(params object[] args) {
		Hashtable hash = new Hashtable(args.Length / 2);
		for (int i = 0; i + 1 < args.Length; i += 2) hash[args[i]] = args[i + 1];
		return hash;
	}

	/// <summary>Moves to "position" or "x"/"y"/"z" ("islocal": localPosition). While one runs on the object, a new one is not added.</summary>
	public static void MoveTo(GameObject target, Hashtable args) {
		moves.RemoveAll(t => t == null || t.done);
		foreach (iTween t in moves) if (t.gameObject == target) return;
		iTween tw = Launch(target, args, Kind.MoveTo);
		tw.isLocal = args["islocal"] is bool b && b;
		tw.toV = Override(tw.isLocal ? target.transform.localPosition : target.transform.position, args, "position");
		moves.Add(tw);
	}

	/// <summary>Scale starts at "scale" or "x"/"y"/"z" and returns to the object's own.</summary>
	public static void ScaleFrom(GameObject target, Hashtable args) {
		iTween tw = Launch(target, args, Kind.ScaleFrom);
		tw.toV = target.transform.localScale;
		tw.fromV = Override(tw.toV, args, "scale");
		target.transform.localScale = tw.fromV;
	}

	/// <summary>The renderer's alpha starts at "alpha" and returns to its own.</summary>
	public static void FadeFrom(GameObject target, Hashtable args) {
		iTween tw = Launch(target, args, Kind.FadeFrom);
		if (tw.renderer == null) return;
		tw.toF = tw.renderer.material.color.a;
		tw.fromF = args.Contains("alpha") ? F(args["alpha"]) : 0;
		tw.Apply(0);
	}

	/// <summary>Sends "onupdate" to the object each frame with the value going from "from" to "to".</summary>
	public static void ValueTo(GameObject target, Hashtable args) {
		iTween tw = Launch(target, args, Kind.ValueTo);
		tw.fromF = F(args["from"]);
		tw.toF = F(args["to"]);
		tw.onUpdate = args["onupdate"] as string;
	}

	// The values are read now: callers change the Hashtable after the call.
	static iTween Launch(GameObject target, Hashtable args, Kind kind) {
		iTween tw = target.AddComponent<iTween>();
		tw.configured = true;
		tw.kind = kind;
		if (args.Contains("time")) tw.time = F(args["time"]);
		if (args.Contains("delay")) tw.delay = F(args["delay"]);
		if (args["easetype"] is EaseType ease) tw.easeType = ease;
		tw.loop = args["looptype"] is LoopType lt && lt == LoopType.loop;
		return tw;
	}

	void Update() {
		if (!configured) { Destroy(this); return; }	// copied by Instantiate: its private state is lost
		if (done) return;
		if (waited < delay) {
			waited += Time.deltaTime;
			if (waited < delay) return;
		}
		if (!started) {
			started = true;
			if (kind == Kind.MoveTo) fromV = isLocal ? transform.localPosition : transform.position;
		}
		elapsed += Time.deltaTime;
		float p = time > 0 ? Math.Min(elapsed / time, 1f) : 1;
		Apply(Ease(p));
		if (p < 1) return;
		if (loop) {
			elapsed = 0;
		} else {
			done = true;
			Destroy(this);
		}
	}

	void Apply(float e) {
		switch (kind) {
		case Kind.MoveTo:
			Vector3 pos = fromV + (toV - fromV) * e;
			if (isLocal) transform.localPosition = pos;
			else transform.position = pos;
			break;
		case Kind.ScaleFrom:
			transform.localScale = fromV + (toV - fromV) * e;
			break;
		case Kind.FadeFrom:
			if (renderer == null) break;
			Color c = renderer.material.color;
			c.a = fromF + (toF - fromF) * e;
			renderer.material.color = c;
			break;
		case Kind.ValueTo:
			if (onUpdate != null) gameObject.SendMessage(onUpdate, fromF + (toF - fromF) * e);
			break;
		}
	}

	float Ease(float t) {
		switch (easeType) {
		case EaseType.linear: return t;
		case EaseType.easeOutCubic: return 1 - (1 - t) * (1 - t) * (1 - t);
		case EaseType.spring: return 1 - (float)(Math.Pow(1 - t, 3) * Math.Cos(2.5 * Math.PI * t));	// overshoots (1.2 at 0.4), settles at 1
		default: return t >= 1 ? 1 : 1 - (float)Math.Pow(2, -10 * t);	// easeOutExpo
		}
	}

	static Vector3 Override(Vector3 v, Hashtable args, string whole) {
		if (args[whole] is Vector3 w) v = w;
		if (args.Contains("x")) v.x = F(args["x"]);
		if (args.Contains("y")) v.y = F(args["y"]);
		if (args.Contains("z")) v.z = F(args["z"]);
		return v;
	}

	static float F(object o) {
		return Convert.ToSingle(o, CultureInfo.InvariantCulture);
	}
}
