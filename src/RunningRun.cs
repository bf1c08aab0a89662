/*
 * Runs the running-mode play scene. Start sets tick spacing, places the lane and the timing
 * cursor, spawns the character and configures the audio. Each Update spawns notes up to preDraw
 * seconds ahead and groups them into NoteGroupRun objects. It then syncs timeProg to the audio,
 * scrolls the lane, judges touches in JudgeNote and misses overdue notes in CheckNote. mNoteList
 * keeps the judgeable notes in time order and is consumed from index 0; DestroyNotes periodically
 * removes spent groups.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 可以自动生音符的
/// </summary>
public class RunningRun : RunningBase {

	public static float tickLength = 6; // 3 in 1 second
	static float runSpeed = 1;
	public static float swipeLength = 7;

	public static float xOffset = -7;

	public Transform preNote;
	public Transform preNoteGroup;
	public Transform timingCursor;
	public Transform hitFx;
	public Transform touchFx;
	public Vector3 hitPos;

	public Transform charParent;
	public Transform[] chars;
	Animation charAnim;
	Renderer renBooster;
	Renderer renAttack;
	ParticleEmitter emitterBooster;

	class TouchData {
		public Vector3 position;
		public float time;
		public NoteGroupRun noteGroup;
	}
	Dictionary<int, TouchData> mTouchDic = new Dictionary<int, TouchData>();
	List<NoteRun> mNoteList = new List<NoteRun>();

	Transform cameraForm;

	float xNoteStart;
	float yPos;
	float preDraw = 3;		// 3 seconds
	float destroyDelay = 1;	// 1 seconds

	Vector3 posBase;
	NoteGroupRun mWas;


	enum CursorState {
		IDLE,			// 两手撒开
		FOCUSING,		// 第一次按下
		ROTATING,		// 长按
	}

	CursorState cursorState;

	float timeLimit;
	bool inited;

	void Start() {

		// Returns before base.Start, so none of the setup below happens in this pass.
		if (Global.mMusicId == 0) {
			// for direct debug
			Global.mMusicId = 902010008;
			Global.mLane = 1;
			Global.mMode = 1;
			Application.LoadLevel("MusicLoading");
			return;


		}
		base.Start();
		Global.ResetStats();

		{
			// Spacing per tick starts at 6 times the speed rate, then is divided by tickCount/4
			// and by bpm/120. For example, rate 1, tickCount 8 and bpm 120 give 6 / 2 / 1 = 3
			// units.
			tickLength = 6 * Global.mSpeedRate;
			tickLength /= (tickCount / 4f);
			tickLength /= (bpm / 120f);

			var trans = transform;
			var pos = audioSrc.transform.position;
			pos.z = 5;
			pos.x += xOffset;
			posBase = pos;
			trans.position = pos;
			var cam = Camera.main;
			cameraForm = cam.transform;
			// hitPos lies 13 units nearer the camera than the lane base along the same screen
			// point, and the cursor sits one unit nearer still, so both overlay the notes.
			var posScreen = cam.WorldToScreenPoint(posBase);
			posScreen.z -= 13;
			hitPos = cam.ScreenToWorldPoint(posScreen);
			posScreen.z -= 1;
			timingCursor.position = cam.ScreenToWorldPoint(posScreen);
			var newScale = new Vector3(1.9f, 1.9f, 1);
			timingCursor.localScale = newScale;

			touchFx.position = hitFx.position = timingCursor.position;

			TouchFx(false);
			HitFx(false);
			timingCursor.animation.Play("release");
		}

		// chars is indexed from mode 1, so mMode 1 selects chars[0].
		var charTr = Instantiate(chars[Global.mMode-1]) as Transform;
		charTr.parent = charParent;
		charTr.localPosition = Vector3.zero;
		charTr.localRotation = Quaternion.identity;
		charAnim = charTr.animation;
		var cr = charTr.GetComponent<CharRun>();
		renBooster = cr.renBooster;
		renAttack = cr.renAttack;
		emitterBooster = cr.emitterBooster;

		// Every clip defaults to playing once. This lets the !charAnim.isPlaying check in Update
		// fall back to running; the clips listed next loop until they are replaced.
		foreach (AnimationState state in charAnim) {
			state.wrapMode = WrapMode.Once;
		}
		charAnim["idle"].wrapMode = WrapMode.Loop;
		charAnim["ready"].wrapMode = WrapMode.Loop;
		charAnim["run"].wrapMode = WrapMode.Loop;
		charAnim["run_fever"].wrapMode = WrapMode.Loop;
		charAnim["attack_quick"].wrapMode = WrapMode.Loop;
		charAnim["attack_quick_fever"].wrapMode = WrapMode.Loop;
		charAnim["dazzle"].wrapMode = WrapMode.Loop;
		charAnim.Play("ready");

		audioSrc.clip = Global.mAudioClip;
		audioSrc.loop = false;
		timeLimit = audioSrc.clip.length;
		// In preplay, play is capped at 30 seconds of the clip.
		if (Global.mPreplay) timeLimit = Mathf.Min(timeLimit, 30);

		CancelInvoke("DestroyNotes");
		// Clears any earlier schedule first. DestroyNotes then runs after 3 seconds and every 2
		// seconds after that.
		InvokeRepeating("DestroyNotes", 3, 2);

		scoreScript.SetValue(score);
		scoreMagScript.SetValue(scoreMag);
		scoreMagScript2.SetValue(scoreMag);
		hpBarScript.SetValue(life / 100);
	}

	/// <summary>
	/// Holds the last audio time copied into timeProg. It is set to -1 once the clip stops, so any
	/// later audio time counts as a change.
	/// </summary>
	float audioTime = -1;

	void Update() {
		base.Update();
		if (sNotes == null) return;

		if (playStatus == PLAYSTATUS.PAUSE) return;

		// every frame update..
		if (noteIdx < sNotes.Length && timeNextNote < audioSrc.time + preDraw && timeProg <= timeLimit) {
			// At most one note spawns per frame. Note k, counted from noteIdxBase, gets time k *
			// tickInterval and local x xNoteStart - k * tickLength.
			float realIdx = (noteIdx - noteIdxBase + 1);
			timeNextNote = realIdx * tickInterval;
			Vector3 pos = new Vector3(xNoteStart - tickLength * realIdx, yPos);
			NoteRun note = CreateNote(pos, timeNextNote);
			// Column 2 marks a skill note ('1') or a long note ('4'). Otherwise column 3 or 4
			// marks a down or up swipe, which shifts yPos so that later notes sit on the new lane.
			if (sNotes[noteIdx][2] == '1') {
				note.type = NoteRun.TypeSkill;
			} else if (sNotes[noteIdx][2] == '4') {
				note.type = NoteRun.TypeLong;
				note.needTouch = true;
			} else if (sNotes[noteIdx][3] == '1') {
				note.swipeDirection = -1;
				yPos -= swipeLength;
				note.type = NoteRun.TypeDown;
			} else if (sNotes[noteIdx][4] == '1') {
				note.swipeDirection = 1;
				yPos += swipeLength;
				note.type = NoteRun.TypeUp;
			}

			// A new group opens when there is none yet, for every skill or swipe note, or when the
			// type differs from the current group's front note. So consecutive normal notes share
			// a group, and so do consecutive long notes. A group opened by a normal note is
			// inactive at once; any other group marks its first note beginTouch.
			if (mWas == null || (note.type != NoteRun.TypeNormal && note.type != NoteRun.TypeLong) || mWas.GetNoteType() != note.type) {
				var clone = Instantiate(preNoteGroup) as Transform;
				clone.parent = transform;
				clone.localPosition = Vector3.zero;
				clone.localScale = Vector3.one;
				mWas = clone.GetComponent<NoteGroupRun>();
				if (note.type != NoteRun.TypeNormal) {
					note.beginTouch = true;
				} else {
					mWas.active = false;
				}
			}


			mWas.AddNote(note);
			note.noteGroup = mWas;
			// Only notes in active groups are judged, so normal notes never enter mNoteList.
			if (note.noteGroup.active && note.type != NoteRun.TypeNormal) {
				mNoteList.Add(note);
			}
			note.Draw();

			noteIdx++;
		}

		// timeProg advances by frame time. While PLAYING, it is replaced by audioSrc.time whenever
		// that value changes.
		timeProg += Time.deltaTime;



		switch (playStatus) {
			case PLAYSTATUS.READY:
			// Starts the audio once timeProg is within one frame of zero.
			if (timeProg + Time.deltaTime > 0) {
				playStatus = PLAYSTATUS.PLAYING;
				audioSrc.Play();
			}
			break;
			case PLAYSTATUS.PLAYING:
			if (timeProg > timeLimit) {
				playStatus = PLAYSTATUS.ENDING;
			} else if (audioSrc.isPlaying) {
				// 每次都会有延时吗
				if (audioSrc.time != audioTime) timeProg = audioTime = audioSrc.time;
			} else {
				// 完成一次 - Miss
				audioTime = -1;
			}
			break;
			case PLAYSTATUS.ENDING:
			// Waits half a second past timeLimit before marking the stage cleared. The return
			// skips scrolling and judging in that frame.
			if (timeProg > timeLimit + 0.5f) {
				playStatus = PLAYSTATUS.END;
				Global.isCleared = true;
				LoadResult();
				return;
			}
			break;
		}

		var pos2 = transform.position;
		// The lane moves one tickLength per tickInterval. Note k then sits at world x posBase.x +
		// xNoteStart exactly when timeProg equals its timeNote.
		pos2.x = posBase.x + timeProg / tickInterval * tickLength;
		transform.position = pos2;

		JudgeNote();
		CheckNote();

		if (inited) {
			if (timingCursor.animation.IsPlaying("touch")) {
				AnimationState state = timingCursor.animation["touch"];
				foreach (Transform tr in timingCursor) {
					Color color = tr.renderer.material.color;
					// The touch clip fades the cursor children from alpha 0.5 up to 1; the release
					// clip below fades them from 1 back to 0.5.
					color.a = 0.5f + (state.time / state.length) / 2;
					tr.renderer.material.color = color;
				}
			} else if (timingCursor.animation.IsPlaying("release")) {
				AnimationState state = timingCursor.animation["release"];
				foreach (Transform tr in timingCursor) {
					Color color = tr.renderer.material.color;
					color.a = 1 - (state.time / state.length) / 2;
					tr.renderer.material.color = color;
				}
			} else if (!timingCursor.animation.isPlaying && mTouchDic.Count > 0) {
				cursorState = CursorState.ROTATING;
				timingCursor.animation.Play("long note");
			}
		} else {
			// Fading is skipped until the release clip started in Start has finished.
			if (!timingCursor.animation.isPlaying) {
				inited = true;
			}
		}

        if (!charAnim.isPlaying) {
			PlayRunAnim();
		}

	}

	NoteRun CreateNote(Vector3 pos, float timeNote) {
		Transform noteTr = Instantiate(preNote, Vector3.zero, Quaternion.identity) as Transform;
		noteTr.parent = transform;
		noteTr.localPosition = pos;
		var note = noteTr.GetComponent<NoteRun>();
		note.beginTouch = false;
		note.needTouch = false;
		note.swipeDirection = 0;
		note.timeNote = timeNote;
		note.type = NoteRun.TypeNormal;
		return note;
	}

	/// <summary>
	/// Walks mNoteList from the front. An overdue note is missed with its whole group, which relies
	/// on MissGroup removing it so that index ii stays 0. The first note still in time ends the
	/// walk, and its lane shift is scheduled if it is inside its window.
	/// </summary>
	void CheckNote() {
		int ii = 0;
		while (mNoteList.Count > ii) {
			NoteRun note = mNoteList[ii];
			if (note.timeNote < timeProg - GetHitWindow(note)) {
				// 虚拟UP
				if (!note.levelHndled && note.swipeDirection != 0) {
					// An overdue swipe still shifts the lane, at once and without a tween. posBase
					// moves opposite to the swipe, so a down swipe raises it by swipeLength.
					note.levelHndled = true;
					posBase.y += note.swipeDirection < 0 ? swipeLength : -swipeLength;
					OnAniUpdate(posBase.y);
				}
				MissGroup(note.noteGroup);

			} else {
				if (note.timeNote <= timeProg + GetHitWindow(note)) {
					HndlLevel(note);
				}
				break;
			}
		}
	}

	/// <summary>
	/// Runs once per swipe note, guarded by levelHndled. It tweens the lane y over one tick,
	/// starting at the note's time, and OnAniUpdate applies each value.
	/// </summary>
	void HndlLevel(NoteRun note) {
		if (!note.levelHndled && note.swipeDirection != 0) {
			note.levelHndled = true;

			var pos = posBase;
			posBase.y += note.swipeDirection < 0 ? swipeLength : -swipeLength;

			iTween.ValueTo(gameObject, iTween.Hash(
				"from", pos.y, "to", posBase.y,
				"easetype", iTween.EaseType.easeOutCubic,
				"time", tickInterval,
				"onupdate", "OnAniUpdate",
				"delay", note.timeNote - timeProg
				));
		}
	}

	/// <summary>
	/// Handles each touch. A lifted finger misses the group it held and releases the cursor when no
	/// fingers remain. A new touch hits the front note if that note starts a group. A held finger
	/// completes a swipe or passes over long notes in its own group.
	/// </summary>
	void JudgeNote() {
		var touches = Input.touches;
		foreach (var touch in touches) {
			TouchData td = null;
			if (touch.phase == TouchPhase.Canceled || touch.phase == TouchPhase.Ended) {
				if (mTouchDic.TryGetValue(touch.fingerId, out td)) {
					if (td.noteGroup != null) {
						MissGroup(td.noteGroup);
						td.noteGroup = null;
					}
					mTouchDic.Remove(touch.fingerId);
					if (mTouchDic.Count == 0 && cursorState != CursorState.IDLE) {
						cursorState = CursorState.IDLE;
						timingCursor.animation.Play("release");
						HitFx(false);
						TouchFx(false);
					}
				}
				if (charAnim.IsPlaying(GetAnimName("attack_quick"))) PlayRunAnim();
			} else {
				NoteRun note = null;
				if(mNoteList.Count > 0) {
					note = mNoteList[0];
				}

				if (touch.phase == TouchPhase.Began) {
					td = new TouchData();
					td.position = touch.position;
					// Recorded time is timeProg minus the touch's deltaTime, and it is compared
					// with note times.
					td.time = timeProg - touch.deltaTime;
					mTouchDic[touch.fingerId] = td;
					if (cursorState == CursorState.IDLE) {
						TouchFx(true);
						cursorState = CursorState.FOCUSING;
						timingCursor.animation.Play("touch");
					}

					if (note != null && note.beginTouch) {
						float abs = Mathf.Abs(td.time - note.timeNote);
						// Only non-swipe notes are scored on touch-down. A swipe only records its
						// group here, and the move branch below scores it.
						if (abs < GetHitWindow(note)) {
							NoteGroupRun ng = note.noteGroup;
							td.noteGroup = ng;
							// level 在touch note group 那。不在这里
							// 这里只处理touch的和击反弹的
							if (note.swipeDirection == 0) {
								HndlHit(abs, false, note);
								if (note.type == NoteRun.TypeLong) {
									// A long note keeps its effect on the group, so MakeInactive
									// can destroy the effect when the group ends.
									ng.hitFx = SpawnHitFx(true);
								} else {
									SpawnHitFx(false);
								}
								ng.RemoveNote(true);
								mNoteList.RemoveAt(0);
							}
						}
					}
				} else {
					if (mTouchDic.TryGetValue(touch.fingerId, out td)) {
						float deltaY = touch.position.y - td.position.y;
						// Movement is measured from the last recorded position, which resets after
						// each 100-pixel step, so one long drag can complete several swipes.
						if (Mathf.Abs(deltaY) > 100f) {
							td.position = touch.position;
							// 移动的时候touch通知
							if (note != null && note.noteGroup == td.noteGroup && deltaY * note.swipeDirection > 0) {
								var abs = Mathf.Abs(timeProg - note.timeNote);
								if (abs < GetHitWindow(note)) {
									HndlLevel(note);
									// hndl level
									HndlHit(abs, false, note);
									SpawnHitFx(false);
									NoteGroupRun ng = note.noteGroup;
									ng.RemoveNote(true);
									mNoteList.RemoveAt(0);
									// Skips the long-note check for this touch once a swipe has
									// been scored.
									continue;
								}
							}
						}
						if (note != null && note.noteGroup == td.noteGroup && note.needTouch) {
							// 如果touch长条话，直接等待开始为自动成功，开始
							if (note.timeNote <= timeProg + Time.deltaTime) {
								HndlHit(0, true, note);
								NoteGroupRun ng = note.noteGroup;
								ng.RemoveNote(true);
								mNoteList.RemoveAt(0);
							}
						}
					}
				}
			}
		}
	}

	void OnAniUpdate(float y) {

		Vector3 pos = transform.position;
		pos.y = y;
		transform.position = pos;
	}

	void MissGroup(NoteGroupRun noteGroup) {
		// An inactive group has already been handled, so a repeat call adds no miss.
		if (!noteGroup.active) return;

		noteGroup.MakeInactive();
		List<NoteRun> nl = noteGroup.noteList;
		// Removes one mNoteList entry per note in the group: index 0, or index 1 when the front
		// entry is not this note.
		for(int ii = 0 ; ii < nl.Count ; ii++) {
			var n = nl[ii];
			var idx = 0;
			// 前面的note已经miss的话，需要
			if(mNoteList[idx] != n) {
				idx++;
			}
			mNoteList.RemoveAt(idx);
			n.DrawMiss();
		}

		Debug.Log("Miss");
		// miss 没有特效 :(
		HitFx(false);
		HndlMiss();
	}

	/// <summary>
	/// An auto-perfect gives 1 life and 20 points. A perfect gives 4 and 100, and any other hit
	/// gives 2 and 60. Points are multiplied by scoreMag and life is capped at 100, so a
	/// non-perfect hit at scoreMag 2 adds 120.
	/// </summary>
	void HndlHit(float abs, bool isAutoPerf, NoteRun note) {
		int judgeLife = 0;
		int judgeScore = 0;
		if (isAutoPerf) {
			judgeIdx = 2;
			judgeLife = 1;
			judgeScore = 20;
		} else {
			if (abs < GetPerfectWindow(note)) {
				judgeIdx = 2;
				judgeLife = 4;
				judgeScore = 100;
			} else {
				judgeIdx = 1;
				judgeLife = 2;
				judgeScore = 60;
			}
		}
		life += judgeLife;
		if (life > 100) life = 100;
		hpBarScript.SetValue(life / 100);

		score += judgeScore * scoreMag;
		scoreScript.SetValue(score);

		ComboUp();
		Global.hitCounts[judgeIdx]++;
		judgeMsg.ShowMsg(judgeIdx);

		// note type
		switch (note.type) {
			case NoteRun.TypeNormal:
			// none
			break;
			case NoteRun.TypeSkill:
			PlayAnim("attack_normal");
			break;
			case NoteRun.TypeLong:
			PlayAnim("attack_quick");
			break;
			case NoteRun.TypeDown:
			PlayAnim("line_down");
			break;
			case NoteRun.TypeUp:
			PlayAnim("line_up");
			break;
		}
	}

	void HndlMiss() {
		// Each miss costs 5 life. Reaching 0 loads the failure scene, but the rest of this method
		// still runs.
		life -= 5;
		if (life <= 0) {
			life = 0;
			LoadFailure();
		}
		hpBarScript.SetValue(life / 100);

		judgeIdx = 0;
		ComboDown();
		Global.hitCounts[judgeIdx]++;
		judgeMsg.ShowMsg(0);

		PlayRunAnim();

		if (Global.mVibrate) Handheld.Vibrate();
	}

	void TouchFx(bool on) {
	}

	void HitFx(bool on) {
	}

	protected override void HndlFeverChg() {
		PlayRunAnim();
	}


	void PlayRunAnim() {
				// Life at 30 or below switches running to the dazzle clip.
				if (life <= 30) {
			PlayAnim("dazzle");
		} else {
			PlayAnim("run");
		}
	}

	void LoadResult() {
		Global.score = score;
		if (!Global.mPreplay) {
			Application.LoadLevel("Result");
		} else {
			Clear.nextScene = "MusicSelect";
			Application.LoadLevel("Clear");
		}
	}

	void LoadFailure() {
		if (!Global.mPreplay) {
			Application.LoadLevel("Failure");
		} else {
			Clear.nextScene = "MusicSelect";
			Application.LoadLevel("Clear");
		}
	}

	string GetAnimName(string name) {
		// Adds _fever while fever is on; dazzle is never suffixed.
		if (name != "dazzle" && Global.isFever) name += "_fever";
		return name;
	}

	void PlayAnim(string name) {
		var anim = GetAnimName(name);
		// Nothing is done if the clip is already playing, so repeated calls do not restart it.
		if (!charAnim.IsPlaying(anim)) {
			charAnim.Play(anim);
			// The booster shows for fever running and quick attacks, and the attack renderer for
			// both attacks. Attacks are checked by the unsuffixed name, so fever variants count
			// too.
			renBooster.enabled = (anim == "run_fever" || name == "attack_quick");
			if (emitterBooster != null) {
				if (anim == "run_fever" || name == "attack_quick") {
					emitterBooster.Emit();
				}
			}
			renAttack.enabled = (name == "attack_normal" || name == "attack_quick");
		}
	}

	/// <summary>
	/// Destroys note-tagged children whose group is inactive and is not the current group. The
	/// group must be empty, or its last note must be more than destroyDelay behind timeProg.
	/// </summary>
	void DestroyNotes() {
		foreach (Transform tr in transform) {
			if (tr.tag == "note") {
				var ng = tr.GetComponent<NoteGroupRun>();
				if (ng != mWas && !ng.active) {
					if (ng.noteList.Count == 0 || ng.timeLast < timeProg - destroyDelay) {
						DestroyObject(tr.gameObject);
					}
				}
			}
		}
	}

	void SpawnHitCircle() {
	}

	HitFx SpawnHitFx(bool longMode) {
		return SpawnHitFx(hitPos, cameraForm, longMode);
	}

	float GetPerfectWindow(NoteRun note) {
		// Swipe notes get double the perfect window.
		return note.swipeDirection != 0 ? perfWindow * 2 : perfWindow;
	}

	float GetHitWindow(NoteRun note) {
		// Swipe notes get double the hit window.
		return note.swipeDirection != 0 ? hitWindow * 2 : hitWindow;
	}
}
