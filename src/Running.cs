/*
 * Drives one play session of a lane-based rhythm chart. Start lays out tracks, lights and camera
 * for Global.mLane lanes and derives the scroll scale from the chart tempo. Each Update then
 * spawns chart rows ahead of time as notes under this scrolling transform, advances play time
 * synced to the audio, and judges touches and overdue notes. Each note is kept in two places: in a
 * NoteGroup that links the notes of one hold or slide chain, and in a per-lane mNoteList queue
 * kept in time order, where only the head is judged. Hits and misses feed the score, life and
 * combo state held in RunningBase.
 */
using UnityEngine;
using System.Collections.Generic;

public class Running : RunningBase
{
    public Transform		preTrack, preLeftLight, preRightLight;
    public Transform		preNoteGroup;
    public Transform		preNote;
    public Transform		prePattern;
    public Transform		cameraPivot;
    public Transform		judgeBar;
    public JudgeLine		judgeLine;
    public FadeOut			judgeLineFail;
    /// <summary>
    /// Indexed by the pattern digit in column 12 of a chart row minus '1', so '1' selects the first
    /// texture.
    /// </summary>
    public Texture2D[]		imgPatterns;

    /// <summary>
    /// Lookahead in seconds: a row is spawned once its hit time is less than this far ahead of play
    /// time.
    /// </summary>
    private float			preDraw = 4.0f;
    /// <summary>
    /// Seconds past a group's last note time, and world units past the line for other children,
    /// before DestroyNotes removes an object.
    /// </summary>
    private float			destroyDelay = 1.0f;

    private Transform		cameraForm;
    private Transform[]		mTracks;
    /// <summary>
    /// mWas holds, per lane, the group the previous row left open for its next note; mWasNew
    /// collects the same while the current row is parsed and then replaces mWas.
    /// </summary>
    private NoteGroup[]		mWas, mWasNew;
    /// <summary>
    /// Maps a lane number to the character column of a chart row that holds that lane's cell.
    /// </summary>
    private int[]			trackIdx;
    /// <summary>
    /// Within one row, lanes at or below this index are no longer scanned leftward as slide
    /// targets; reset to -1 before each row.
    /// </summary>
    private int				leftLimit;

    private float			zJudge;

    private float			timeLimit;

    /// <summary>
    /// Per-lane queues in spawn order, which is time order; touch judging and CheckNote only ever
    /// look at the head, or the second entry for a held multi-tap.
    /// </summary>
    private List<Note>[]	mNoteList;

    /// <summary>
    /// Per-finger state keyed by fingerId: track is the lane under the finger now (-1 when off the
    /// boards), trackJudge is the lane where it last scored, noteGroup is the group it started by
    /// tapping, and time is the estimated touch-down play time.
    /// </summary>
    class TouchData {
        public int			track;
        public int			trackJudge;
        public NoteGroup	noteGroup;
        public float		time;
    }

    private Dictionary<int, TouchData>	mTouchDic = new Dictionary<int, TouchData>();

    /// <summary>
    /// Last distinct audio clock reading seen; set back to -1 whenever the audio is not playing.
    /// </summary>
    private float			audioTime = -1;

    private void Start()
    {
		// With no song chosen, load MusicLoading with fixed defaults instead of starting play.
		if (Global.mMusicId == 0) {
			Global.mMusicId = 45;
			Global.mLane = 4;
			Global.mMode = 1;
			Application.LoadLevel("MusicLoading");
			return;
		}

        base.Start();

        Global.ResetStats();

        // tickLength is in world units per chart row. Example: speed rate 1, tickCount 4, bpm 120
        // gives 0.5 / 1 / 1 = 0.5 units, with a tickInterval of 0.125 s, so notes move 4 units per
        // second. The ratio tickLength / tickInterval always works out to 4 * mSpeedRate, whatever
        // the bpm and tick count.
        tickLength = 0.5f * Global.mSpeedRate;
        Debug.Log( tickCount + " " + bpm );
        tickLength /= tickCount / 4;
        tickLength /= bpm / 120;


        //トラック配置
        Vector3		pos = new Vector3( 0.0f, 0, 14.0f );
        // Tracks sit at x = 0, 1, … one unit apart, and each Board learns its lane index so that
        // raycast hits map back to lanes.
        mTracks = new Transform[Global.mLane];
        for (int lp = 0; lp < Global.mLane; ++lp) {
            mTracks[lp] = Instantiate( preTrack, pos, Quaternion.identity ) as Transform;
            mTracks[lp].Find( "Board" ).GetComponent<Board>().track = lp;
            pos.x += 1.0f;
        }        

        //左右ライト配置
        Transform		light = Instantiate( preRightLight ) as Transform;
        // After the loop pos.x equals the lane count; taking localScale.x * 10 as the light's
        // width, its inner edge lands at lane count - 0.5, the outer edge of the last lane.
        pos.x += -0.5f + light.localScale.x * 10.0f / 2;
        light.localPosition = pos;

        light = Instantiate( preLeftLight ) as Transform;
        // Mirror of the right light: its inner edge sits at -0.5, the outer edge of lane 0.
        pos.x = -0.5f - light.localScale.x * 10.0f / 2;
        light.localPosition = pos;

        mWas = new NoteGroup[Global.mLane];
        trackIdx = new int[Global.mLane];
        // Column layout of chart rows per lane count; for example, with 4 lanes, lanes 0 to 3 read
        // columns 0, 3, 6 and 9.
        switch (Global.mLane) {
        case 4:
            trackIdx[0] = 0;
            trackIdx[1] = 3;
            trackIdx[2] = 6;
            trackIdx[3] = 9;
            break;
        case 5:
            trackIdx[0] = 0;
            trackIdx[1] = 2;
            trackIdx[2] = 4;
            trackIdx[3] = 6;
            trackIdx[4] = 8;
            break;
        case 6:
            trackIdx[0] = 0;
            trackIdx[1] = 2;
            trackIdx[2] = 4;
            trackIdx[3] = 5;
            trackIdx[4] = 7;
            trackIdx[5] = 9;
            break;
        }

        mNoteList = new List<Note>[Global.mLane];
        for (int lp = 0; lp < mNoteList.Length; ++lp) {
            mNoteList[lp] = new List<Note>();
        }

        cameraForm = Camera.main.transform;
        pos = cameraPivot.localPosition;
        // Centres the camera pivot over the lanes (x + 1.5 for 4 lanes, the midpoint of 0 to 3),
        // and for each lane beyond 4 raises it by 0.5 and pulls it back by 0.25.
        pos.x += (Global.mLane / 2.0f - 0.5f);
        pos.y += (Global.mLane - 4) * 0.5f;
        pos.z -= (Global.mLane - 4) * 0.25f;
        cameraPivot.localPosition = pos;

        pos = transform.position;
        // Starting offset equals the distance notes travel in preDraw seconds; Update overwrites
        // it from timeProg on its first frame.
        pos.z = (preDraw / tickInterval) * tickLength;
        transform.position = pos;

        // World z at which hit effects are spawned and moved.
        zJudge = judgeBar.position.z;

        audioSrc.clip = Global.mAudioClip;
        audioSrc.loop = false;

        // Play ends at the clip length, or at 30 s at most when preplaying.
        timeLimit = audioSrc.clip.length;
        if (Global.mPreplay) {
            timeLimit = Mathf.Min( timeLimit, 30.0f );
        }

        // DestroyNotes runs every 2 s, starting 3 s in; cancelling first keeps only one repeating
        // schedule.
        CancelInvoke( "DestroyNotes" );
        InvokeRepeating( "DestroyNotes", 3, 2.0f );

        scoreScript.SetValue( score );
        scoreMagScript.SetValue( scoreMag );
        scoreMagScript2.SetValue( scoreMag );
        hpBarScript.SetValue( life / 100 );
    }

    private void Update()
    {
        // Handles Escape-to-pause before anything else this frame.
        base.Update();

        //譜面読み込みが終わってなければリターン
        if (sNotes == null)
            return;

        //停止中はリターン
        if (playStatus == PLAYSTATUS.PAUSE)
            return;

		// At most one chart row is spawned per frame: only while rows remain, the row's time is
		// within preDraw seconds, and play time has not passed timeLimit.
		if (noteIdx < sNotes.Length &&
			timeNextNote < (timeProg + preDraw) &&
			timeProg <= timeLimit
		) {
			// noteDraw is the row's 1-based position after the header, so the row is due at
			// noteDraw * tickInterval; for example, the first row with tickInterval 0.125 is due
			// at 0.125 s. timeNextNote is set before ParseNote, which stamps it on every note it
			// creates.
			float			noteDraw = noteIdx - noteIdxBase + 1;
			timeNextNote = noteDraw * tickInterval;

            // Fresh continuation map and leftLimit for each row; lanes are parsed left to right,
            // which the leftLimit rule relies on.
            mWasNew = new NoteGroup[Global.mLane];
            leftLimit = -1;
            for (int lp = 0; lp < Global.mLane; ++lp) {
                ParseNote( lp, sNotes[noteIdx][trackIdx[lp]] );
            }
            // A pattern plane is placed for a nonzero digit in column 12, but not on rows whose
            // column 0 is '2'.
            if (sNotes[noteIdx][12] != '0') {
                int             patn = sNotes[noteIdx][12] - '1';
                if (patn >= 0 && patn < imgPatterns.Length && sNotes[noteIdx][0] != '2') {
                    Transform		clone;
                    clone = Instantiate( prePattern ) as Transform;
                    clone.parent = transform;
                    // Scaled and centred to span all lanes, and placed lane-count units behind
                    // this row.
                    clone.localScale = new Vector3( 0.1f * Global.mLane, 1, 0.1f * Global.mLane );
                    Vector3		posPattern = new Vector3( Global.mLane / 2.0f - 0.5f, 0, tickLength * noteDraw - Global.mLane );
                    clone.localPosition = posPattern;
                    clone.renderer.material.mainTexture = imgPatterns[patn];
                }
            }
            // The groups this row left open become the ones the next row's notes may join.
            mWas = mWasNew;

            ++noteIdx;
		}

		// Time advances after spawning and before judging; while paused, Update has already
		// returned above, so timeProg stands still.
		timeProg += Time.deltaTime;

		switch (playStatus) {
		case PLAYSTATUS.READY:
			// Audio starts on the frame play time would cross 0; timeProg begins at -2 s.
			if (timeProg + Time.deltaTime > 0) {
				playStatus = PLAYSTATUS.PLAYING;
				audioSrc.Play();
			}
			break;
		case PLAYSTATUS.PLAYING:
			// Drift correction: audioSrc.time is only compared when its value changes, and
			// timeProg jumps to it only when the two differ by more than 0.2 s; otherwise time
			// stays frame-smooth.
			if (timeProg >= timeLimit) {
				playStatus = PLAYSTATUS.ENDING;
			} else if (audioSrc.isPlaying) {
				if (audioSrc.time != audioTime) {
					audioTime = audioSrc.time;
					if (Mathf.Abs( audioTime - timeProg ) > 0.2f) {
						timeProg = audioTime;
					}
				}
			} else {
				audioTime = -1;
			}
			break;
		case PLAYSTATUS.ENDING:
			// Half a second of grace after timeLimit before the result scene loads.
			if (timeProg > timeLimit + 0.5f) {
				playStatus = PLAYSTATUS.END;

				Global.isCleared = true;
				LoadResult();
				return;
			}
			break;
		}

        Vector3		pos = transform.position;
        // Scrolls the whole note parent: a note at local z tickLength * n reaches world z 0
        // exactly when timeProg equals n * tickInterval, its timeNote.
        pos.z = -(timeProg / tickInterval) * tickLength;
        transform.position = pos;

        // Touches are judged before CheckNote, so a note hit this frame is not first dropped as
        // overdue.
        JudgeNote();

        CheckNote();
    }

    /// <summary>
    /// Turns one chart cell into a note. '1', '4', '8', '9' and '3' always create one; '5' and '6'
    /// create one only when the previous row left a group open in this lane, and other characters
    /// create nothing. The note joins that open group or starts a new NoteGroup, and the
    /// continuation check at the end decides whether the group stays open for the next row.
    /// </summary>
    private void ParseNote(int track, char note)
    {
        int             slideDirection = 0;
        bool            bGenNote = false;
        NoteGroup       noteGroup = mWas[track];

        switch (note) {
        case '1':
            bGenNote = true;
            break;

        case '9':
            bGenNote = true;
            break;

        case '8':
            bGenNote = true;
            break;

        case '4':
            bGenNote = true;
            break;

        case '5':
        case '6':
            if (noteGroup == null)
                break;
            goto case '3';
        
        // Slide search, done for '3' and for '5'/'6' that continue a group: look for a target cell
        // in the same row. '7' is always a target; a '5' on the left or a '6' on the right is one
        // only when the next row in that lane holds '4', '5' or '6'. Non-qualifying '5'/'6' cells
        // are passed over, and any other character ends the scan. '6' scans only right, '5' only
        // left, and '3' scans left, then right if nothing was found.
        case '3':
            bGenNote = true;
            if (note == '6')
                goto LEFT_CHECKED;

            //左側に消せるノートがあるかスキャン
            for (int lp = track - 1; lp > leftLimit; --lp) {
                switch (sNotes[noteIdx][trackIdx[lp]]) {
                case '5':
                    if ((sNotes[noteIdx + 1][trackIdx[lp]] >= '4') &&
                        (sNotes[noteIdx + 1][trackIdx[lp]] <= '6')) {
                        // Left target: leftLimit becomes this lane so later lanes cannot scan left
                        // past it; the direction is negative, for example lane 3 to lane 1 gives
                        // -2.
                        leftLimit = track;
                        slideDirection = lp - track;
                    }
                    break;

                case '7':
                    leftLimit = track;
                    slideDirection = lp - track;
                    break;

                default:
                    goto LEFT_CHECKED;
                }
                if (slideDirection != 0)
                    break;
            }
            if (note == '5')
                break;		//左を優先。5は右スキャン不要

LEFT_CHECKED:            
            if (slideDirection == 0) {
                //右側に消せるノートがあるかスキャン
                for (int lp = track + 1; lp < Global.mLane; ++lp) {
                    switch (sNotes[noteIdx][trackIdx[lp]]) {
                    case '6':
                        if ((sNotes[noteIdx + 1][trackIdx[lp]] >= '4') &&
                            (sNotes[noteIdx + 1][trackIdx[lp]] <= '6')) {
                            // Right target: leftLimit moves to the target lane so lanes right of
                            // it cannot reach back to it.
                            leftLimit = lp;
                            slideDirection = lp - track;
                        }
                        break;

                    case '7':
                        leftLimit = lp;
                        slideDirection = lp - track;
                        break;

                    default:
                        goto RIGHT_CHECKED;
                    }
                    if (slideDirection != 0)
                        break;
                }
            }

RIGHT_CHECKED:
            break;

        default:
            break;
        }

        if (bGenNote) {
            // x is the lane and z is tickLength times the row's 1-based index, which matches
            // timeNextNote for scrolling.
            Vector3		     pos = new Vector3( track * 1.0f, 0, tickLength * (noteIdx - noteIdxBase + 1) );

            Note             note1 = CreateNote( pos, timeNextNote );
            note1.swipeDirection = slideDirection;
            note1.track = track;
            note1.type = note;
            if (note == '8') {
                // Multi-tap: column 10 holds the tap count as a digit and column 11 a sound
                // character.
                note1.count = sNotes[noteIdx][10] - '0';
                note1.sound = sNotes[noteIdx][11];
            }

            if (noteGroup == null) {
                // Only a note that opens a group can be judged on touch-down, '9' excepted; later
                // notes of a chain keep CreateNote's false.
                if (note == '9')
                    note1.beginTouch = false;
                else
                    note1.beginTouch = true;
                Transform     clone = Instantiate( preNoteGroup ) as Transform;
                clone.parent = transform;
                clone.localPosition = Vector3.zero;
                clone.localScale = Vector3.one;
				noteGroup = clone.GetComponent<NoteGroup>();
            }
            note1.noteGroup = noteGroup;

            noteGroup.AddNote( note1 );
            // A group already missed is inactive, so its later notes are drawn but never queued
            // for judging.
            if (note1.noteGroup.active) {
                mNoteList[track].Add( note1 );
            }

            //スライド発生時はスライド中として扱う
            track += note1.swipeDirection;

            // The group stays open when a '4' has '4' to '6' in the destination lane of the next
            // row, or when a '3', '5' or '6' lands on a '5' or '6' cell in this row; then this
            // note is not the group's last.
            if (((note == '4') && ((sNotes[noteIdx + 1][trackIdx[track]] >= '4') &&
					(sNotes[noteIdx + 1][trackIdx[track]] <= '6'))) ||
				(((note == '3') || (note == '5') || (note == '6')) &&
				((sNotes[noteIdx    ][trackIdx[track]] == '5') ||
					(sNotes[noteIdx    ][trackIdx[track]] == '6')))
			) {
                mWasNew[track] = noteGroup;
                note1.endTouch = false;
            }
        }
    }

    /// <summary>
    /// Defaults are a non-starting, group-ending note with no slide; ParseNote overrides them as
    /// the chart requires.
    /// </summary>
    private Note CreateNote(Vector3 pos, float timeNote)
    {
        Transform     clone = Instantiate( preNote ) as Transform;
        clone.parent = transform;
        clone.localScale = Vector3.one;
        clone.localPosition = pos;
		Note			note1 = clone.GetComponent<Note>();
        note1.beginTouch = false;
        note1.endTouch = true;
        note1.swipeDirection = 0;
        note1.timeNote = timeNote;
        return note1;
    }

    private void HndlTrackTouch(int track, bool on)
    {
        // -1 marks a finger that is over no board, so stale tracks can be passed here without
        // effect.
        if (track < 0)
            return;
        mTracks[track].Find( "Board" ).SendMessage( "HndlTouch", on );
    }

    /// <summary>
    /// Handles each finger every frame. A touch-down on a lane judges that lane's head note if it
    /// opens a group. Moving or holding judges slide destinations, hold continuations and '9'
    /// notes. Lifting the finger misses the group it had started.
    /// </summary>
    private void JudgeNote()
    {
        Camera		cam = Camera.main;

        foreach (Touch touch in Input.touches) {
            // Releasing while a started group is unfinished misses the rest of it; MissGroup
            // ignores groups that are already inactive.
            if ((touch.phase == TouchPhase.Ended) || (touch.phase == TouchPhase.Canceled)) {
                TouchData      prev;
                if (mTouchDic.TryGetValue( touch.fingerId, out prev )) {
                    if (prev.noteGroup != null) {
                        MissGroup( prev.noteGroup );
                        prev.noteGroup = null;
                    }
                    HndlTrackTouch( prev.track, false );
                    mTouchDic.Remove( touch.fingerId );
                }
            } else {
                RaycastHit         rayhit;
                int				    hitTrack = -1;
                Ray			        ray = cam.ScreenPointToRay( touch.position );

                // Touch-downs count only on boards hit at z ≤ 1; held or moving fingers register
                // on any board.
                if (Physics.Raycast( ray.origin, ray.direction * 10, out rayhit)) {
                    if (touch.phase == TouchPhase.Began) {
                        Vector3		    hitPos = rayhit.point;
                        if (hitPos.z > 1.0f)
                            goto NOT_HIT;
                    }
                    hitTrack = rayhit.transform.GetComponent<Board>().track;
                }
NOT_HIT:        
				if (hitTrack < 0) {
                    TouchData   prev;
                    if (mTouchDic.TryGetValue( touch.fingerId, out prev )) {
                        HndlTrackTouch( prev.track, false );
                        prev.track = -1;
                    }
                    continue;
                }

                if (touch.phase == TouchPhase.Began) {
                    TouchData   prev = new TouchData();
                    prev.trackJudge = prev.track = hitTrack;
                    // Subtracting the touch's deltaTime backdates the press to when it happened
                    // between frames.
                    prev.time = timeProg - touch.deltaTime;

                    mTouchDic[touch.fingerId] = prev;

                    HndlTrackTouch( prev.track, true );

                    if (mNoteList[hitTrack].Count > 0) {
                        Note        note = mNoteList[hitTrack][0];
                        if (note.beginTouch) {
                            // Multi-tap: any tap once the note is less than one hit window ahead
                            // scores an auto perfect. Each tap uses up one count, and the note
                            // leaves the queue at zero; after its time it stays tappable until
                            // CheckNote drops it.
                            if (note.type == '8') {
                                if (note.timeNote < (prev.time + GetHitWindow( note ))) {
                                    HndlHit( 0, true, note );
                                    note.count--;
                                    if (note.count <= 0) {
                                        mNoteList[note.track].Remove( note );
                                        NoteGroup   tmpGroup = note.noteGroup;
                                        SpawnHitFx( note.track, false );
                                        tmpGroup.RemoveNote( true );
                                    } else {
                                        note.DrawHitMulti();
                                    }
                                }
                            } else {
                                // Other group starts must land within ± the hit window, doubled
                                // for slides. Example: with a 0.15 s window, a tap 0.1 s early
                                // counts but misses the 0.08 s perfect window, so it scores 60
                                // points.
                                float       abs = Mathf.Abs( prev.time - note.timeNote );
                                if (abs < GetHitWindow( note )) {
                                    NoteGroup   tmpGroup = note.noteGroup;
                                    // Binding the group to this finger means lifting early misses
                                    // it, and later slide and hold notes are checked against it.
                                    prev.noteGroup = tmpGroup;
                                    // A slide start stays queued and is judged when the finger
                                    // reaches its destination lane.
                                    if (note.swipeDirection == 0) {
                                        mNoteList[note.track].Remove( note );

                                        HndlHit( abs, false, note );
                                        // '4' and '3' keep a long hit effect on the group so that
                                        // later slide hits can move it.
                                        if ((note.type == '4') || (note.type == '3')) {
                                            tmpGroup.hitFx = SpawnHitFx( note.track, true );
                                            tmpGroup.DrawAll();
                                        } else {
                                            SpawnHitFx( note.track, false );
                                        }
                                        
                                        tmpGroup.RemoveNote( true );
                                    }
                                }
                            }
                        }
                    }
                } else {
                    TouchData  prev;
                    if (mTouchDic.TryGetValue( touch.fingerId, out prev )) {
                        if (hitTrack != prev.track) {
                            HndlTrackTouch( prev.track, false );
                            prev.track = hitTrack;
                            HndlTrackTouch( prev.track, true );

                            // Slide: the head of the lane where the finger last scored must belong
                            // to this finger's group and point to the new lane. Within the window
                            // it scores, the effect follows to the new lane, and judging continues
                            // from there.
                            if (mNoteList[prev.trackJudge].Count > 0) {
                                Note n = mNoteList[prev.trackJudge][0];
                                if ((n.noteGroup == prev.noteGroup) &&
                                        (hitTrack == (n.track + n.swipeDirection))) {
                                    float       abs = Mathf.Abs( timeProg - n.timeNote );
                                    if (abs < GetHitWindow( n )) {
                                        mNoteList[n.track].Remove( n );

                                        HndlHit( abs, false, n );
                                        NoteGroup   group = n.noteGroup;
                                        if (group.hitFx != null) {
                                            Vector3		hitFxPos = new Vector3( hitTrack, 0, zJudge );
                                            group.hitFx.transform.position = hitFxPos;
                                        }
                                        group.RemoveNote( true );

                                        prev.trackJudge = hitTrack;
										// Skips the hold check below for this touch this frame.
										continue;
                                    }
                                }
                            }
                        }
                        if (mNoteList[hitTrack].Count > 0) {
                            Note        note = mNoteList[hitTrack][0];
                            // Either a '9' of any group, or a non-start, non-slide note of this
                            // finger's own group that IsFirstNote reports as first, i.e. a hold
                            // continuation. Both score an auto perfect once due, with no early
                            // window.
                            if ((note.type == '9') || ((note.noteGroup.IsFirstNote( note )) && ((note.noteGroup == prev.noteGroup) && 
                                    (note.beginTouch == false) && (note.swipeDirection == 0)))) {
                                // Adding deltaTime lets a note due before the next frame count
                                // now.
                                if (note.timeNote <= timeProg + Time.deltaTime) {
                                    mNoteList[note.track].Remove( note );

                                    HndlHit( 0, true, note );
                                    NoteGroup   group = note.noteGroup;
                                    group.RemoveNote( true );

                                    prev.trackJudge = hitTrack;
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// For each lane, drops overdue heads one by one; queues are in time order, so the first head
    /// that is not overdue ends that lane.
    /// </summary>
    private void CheckNote()
    {
		for (int lp = 0; lp < mNoteList.Length; ++lp) {
			while (mNoteList[lp].Count > 0) {
				Note		note = mNoteList[lp][0];
                // A due multi-tap is held: its group is unparented so it stops scrolling, and the
                // note is snapped to z 0. Once the next note in the lane comes within the hit
                // window it is missed and reparented, so it scrolls off and DestroyNotes, which
                // walks this transform's children, can remove it.
                if ((note.type == '8') && (note.timeNote <= timeProg)) {
                    if ((mNoteList[lp].Count > 1) && (mNoteList[lp][1].timeNote) < (timeProg + GetHitWindow( note ))) {
                        MissGroup( note.noteGroup );
						note.noteGroup.transform.parent = transform;
                        continue;
                    } else {
                        if (note.noteGroup.transform.parent != null) {
                            note.noteGroup.transform.parent = null;
                            Vector3     pos = note.transform.position;
                            pos.z = 0;
                            note.transform.position = pos;
                        }
                        break;
                    }
                } else if (note.timeNote < (timeProg - GetHitWindow( note ))) {
					MissGroup( note.noteGroup );
					continue;
				} else{
					break;
				}
			}
		}
	}

    private void MissGroup(NoteGroup noteGroup)
    {
        // Each group costs at most one miss, however many of its notes are overdue or released.
        if (noteGroup.active == false)
            return;

        noteGroup.MakeInactive();

        HndlMiss();

        List<Note>      noteList = noteGroup.noteList;
        for (int lp = 0; lp < noteList.Count; ++lp) {
            Note        note = noteList[lp];
            mNoteList[note.track].Remove( note );
            note.DrawMiss();
        }
    }

    /// <summary>
    /// Auto perfects add 1 life and 50 points for '8'/'9', 20 for others; timed hits under the
    /// perfect window add 4 life and 100 points, other timed hits 2 life and 60 points. Points are
    /// multiplied by scoreMag, so a timed perfect during fever (x10) adds 1000. judgeIdx indexes
    /// hitCounts and the message, and ComboUp reads it.
    /// </summary>
    private void HndlHit(float abs, bool isAutoPerf, Note note)
	{
		int				judge;
		int				point;
        if (isAutoPerf) {
            judgeIdx = 2;
            switch (note.type) {
            case '8':       //メルトは青AUTOPERFECT
            case '9':       //メルトは青AUTOPERFECT
				judge = 1;
				point = 50;
                break;
            default:
				judge = 1;
				point = 20;
                break;
            }
        } else {
            if (abs < GetPerfectWindow( note )) {
                judgeIdx = 2;
				judge = 4;
				point = 100;
            } else {
                judgeIdx = 1;
				judge = 2;
				point = 60;
            }
        }
		life += judge;
		if (life > 100)
			life = 100;
		hpBarScript.SetValue( life / 100 );
        score += point * scoreMag;
        scoreScript.SetValue( score );

        ComboUp();

        ++Global.hitCounts[judgeIdx];
        judgeMsg.ShowMsg( judgeIdx );

        judgeLine.DrawHit();
    }

    private void HndlMiss()
    {
        // Each miss costs 5 life; at 0 life is clamped and the failure scene is requested.
        life -= 5;
		if (life <= 0) {
			life = 0;
			LoadFailure();
		}
		hpBarScript.SetValue( life / 100 );
        judgeIdx = 0;
        ComboDown();

        ++Global.hitCounts[0];
        judgeMsg.ShowMsg( 0 );

        judgeLineFail.DrawHit();

        if (Global.mVibrate) {
            Handheld.Vibrate();
        }
    }

    /// <summary>
    /// 定期呼び出し：画面外のノーツグループを削除する
    /// </summary>
    private void DestroyNotes()
    {
        // Group objects tagged "note" are destroyed once inactive and more than destroyDelay past
        // their last note time; other children, such as pattern planes, once their world z plus
        // the lane count falls below -destroyDelay.
        foreach (Transform child in transform) {
            if (child.tag == "note") {
                NoteGroup       noteGroup = child.GetComponent<NoteGroup>();
                if ((noteGroup.active == false) &&
                    (noteGroup.timeLast < (timeProg - destroyDelay))) {
                    DestroyObject( child.gameObject );
                }
            } else {
                Vector3         pos = child.position;
                if ((pos.z + Global.mLane) < -destroyDelay)
                    DestroyObject( child.gameObject );
            }
        }
    }

    private void DrawAllNotes()
    {
        for (int lp = 0; lp < Global.mLane; ++lp) {
            for (int lp2 = 0; lp2 < mNoteList[lp].Count; ++lp2) {
                mNoteList[lp][lp2].Draw();
            }
        }
    }

    private void LoadResult()
    {
		// Preplay routes through the Clear scene back to MusicSelect instead of showing results.
		Global.score = score;
		if (!Global.mPreplay) {
			Application.LoadLevel( "Result" );
		} else {
			Clear.nextScene = "MusicSelect";
			Application.LoadLevel( "Clear" );
		}
    }

    private void LoadFailure()
    {
		if (!Global.mPreplay) {
			Application.LoadLevel( "Failure" );
		} else {
			Clear.nextScene = "MusicSelect";
			Application.LoadLevel( "Clear" );
		}
    }

    private void SpawnHitCircle(int track)
    {
    }

    private HitFx SpawnHitFx(int track, bool longMode)
    {
        Vector3       pos = new Vector3( track, 0, zJudge );
        return SpawnHitFx( pos, cameraForm, longMode );
    }

    /// <summary>
    /// Redraws every queued note and every board whenever fever starts or ends.
    /// </summary>
    protected override void HndlFeverChg()
    {
        DrawAllNotes();
        for (int lp = 0; lp < mTracks.Length; ++lp) {
            mTracks[lp].Find( "Board" ).GetComponent<Board>().Draw();
        }
    }

    /// <summary>
    /// Static, so the value outlives the scene; Start recomputes it every play.
    /// </summary>
    public static float     tickLength = 0.5f;

	private float GetPerfectWindow(Note note)
	{
		float	window = perfWindow;
		// Slides get double windows; with the base values, perfect becomes 0.16 s and hit 0.30 s.
		if (note.swipeDirection != 0) {
			window *= 2;
		}
		return window;
	}

	private float GetHitWindow(Note note)
	{
		float	window = hitWindow;
		if (note.swipeDirection != 0) {
			window *= 2;
		}
		return window;
	}
}
