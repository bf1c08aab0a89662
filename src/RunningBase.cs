/*
 * Shared play-scene logic. Start reads the '#NAME:value;' header lines at the top of Global.mNotes
 * for BPM and TICKCOUNT and marks the first chart row; the subclass drives play from these fields.
 * It keeps score, life and combo plus a score multiplier whose fever phase ends by a timed Invoke
 * and calls the subclass's HndlFeverChg on each change. It also handles pausing and resuming from
 * Escape, app suspension and OnGUI buttons, and spawns hit-circle and hit-effect objects.
 */
using UnityEngine;

public abstract class RunningBase : BgBase
{
    public Transform        preHitCircle;
    public Transform        preHitFx;
    public Score            scoreScript;
    public ScoreMag         scoreMagScript, scoreMagScript2;
    public HpBar            hpBarScript;
    public JudgeMsg         judgeMsg;
    public Combo            comboMsg, comboMsg2;

    public AudioSource      audioSrc;

    //PAUSED 
    public Texture2D        texPauseBg;
    public GUIStyle[]       btnPauses;
    public AudioSource      audioSe;

    /// <summary>
    /// READY until play time reaches 0, then PLAYING, ENDING after timeLimit, and END when the
    /// result loads; PAUSE saves the previous state in playStatusBack.
    /// </summary>
    protected enum PLAYSTATUS {
        READY, PLAYING, PAUSE, ENDING, END
    }

    /// <summary>
    /// Chart lines: noteIdx is the next row to spawn, noteIdxBase the first row after the header.
    /// </summary>
    protected string[]      sNotes;
    protected int           noteIdx;
    protected int			noteIdxBase;
    protected float         timeNextNote;
    /// <summary>
    /// Seconds per chart row.
    /// </summary>
    protected float         tickInterval;
    protected float         bpm, tickCount;

    /// <summary>
    /// comboThis counts hits toward the next multiplier step, and comboCountMax is set per mode in
    /// Start.
    /// </summary>
    protected int           comboCount, comboCountMax = 5;
    protected int			comboThis;
    protected int           scoreMag = 1;
    protected int           score = 0;

    protected PLAYSTATUS    playStatus;
    protected PLAYSTATUS    playStatusBack;

    protected float			life = 100;

    /// <summary>
    /// Half-widths in seconds of the absolute timing error.
    /// </summary>
    protected float         hitWindow = 0.15f;
    protected float			perfWindow = 0.08f;

    /// <summary>
    /// 負値でも良いのでノーツが出現する時間までを十分長くする
    /// </summary>
    protected int           judgeIdx = -1;
    /// <summary>
    /// Play time in seconds; audio starts when it crosses 0.
    /// </summary>
    protected float         timeProg = -2.0f;

    protected void Start()
    {
        base.Start();

        //リーディング（BPMと#の個数）
        sNotes = Global.mNotes;
        for (int lp = 0; lp < sNotes.Length; ++lp) {
            // Example: "#BPM:150;" gives param "BPM" and value text "150"; TryParse writes 0 when
            // parsing fails.
            if (sNotes[lp][0] == '#') {
                int             sep = sNotes[lp].IndexOf( ':' );
                if (sep >= 0) {
                    string          param = sNotes[lp].Substring( 1, sep - 1 );
                    if (param.CompareTo( "BPM" ) == 0) {
                        int             end = sNotes[lp].IndexOf( ';' );
                        float.TryParse( sNotes[lp].Substring( sep + 1, end - sep - 1 ), out bpm );
                    } else if (param.CompareTo( "TICKCOUNT" ) == 0) {
                        int             end = sNotes[lp].IndexOf( ';' );
                        float.TryParse( sNotes[lp].Substring( sep + 1, end - sep - 1 ), out tickCount );
                    }
                }
            } else {
                // The first non-header line is the first chart row, so all header lines must come
                // before any row.
                noteIdx = noteIdxBase = lp;
                break;
            }
        }
        // Example: bpm 150 and tickCount 4 give 60 / 600 = 0.1 s per row.
        tickInterval = 60.0f / (bpm * tickCount);

        // Hits per multiplier step: 20 in mode 1, 30 in mode 3, 40 otherwise.
        switch (Global.mMode) {
        case 1:
            comboCountMax = 20;
            break;
        case 3:
            comboCountMax = 30;
            break;
        default:
            comboCountMax = 40;
            break;
        }
    }

	protected void Update()
    {
        // GetKey stays true every frame while held; DoPause's state check makes repeats harmless.
        if ((quitOnEsc) && (Input.GetKey( KeyCode.Escape ))) {
            DoPause();
        }
    }

    protected void SpawnHitCircle(Vector3 pos, Transform parent)
    {
        Quaternion    rtnX90 = Quaternion.Euler( 90, 0, 0 );
        
        // The three circles, with first arguments 1 to 3, take consecutive colour indices wrapping
        // within 0 to 2 from a random start; for example, start 2 gives 2, 0, 1.
        int       colorIdx = Random.Range( 0, 3 );
        {
            Transform     clone = Instantiate( preHitCircle, pos, Quaternion.identity ) as Transform;
            clone.parent = parent;
            clone.localRotation = rtnX90;
            HitCircle       circle = clone.GetComponent<HitCircle>();
            circle.Init( 1, colorIdx );
            colorIdx++;
            if (colorIdx >= 3)
                colorIdx = 0;
        }

        {
            Transform     clone = Instantiate( preHitCircle, pos, Quaternion.identity ) as Transform;
            clone.parent = parent;
            clone.localRotation = rtnX90;
            HitCircle       circle = clone.GetComponent<HitCircle>();
            circle.Init( 2, colorIdx );
            colorIdx++;
            if (colorIdx >= 3)
                colorIdx = 0;
        }

        {
            Transform     clone = Instantiate( preHitCircle, pos, Quaternion.identity ) as Transform;
            clone.parent = parent;
            clone.localRotation = rtnX90;
            HitCircle       circle = clone.GetComponent<HitCircle>();
            circle.Init( 3, colorIdx );
        }
    }

    /// <summary>
    /// HITFxサブルーチン
    /// </summary>
    protected HitFx SpawnHitFx(Vector3 pos, Transform parent, bool longMode)
    {
        // Effect is parented to the given transform and turned -90 degrees about x relative to it;
        // the caller may keep the returned HitFx.
        Quaternion    rtnX270 = Quaternion.Euler( -90, 0, 0 );
        Transform     clone = Instantiate( preHitFx, pos, Quaternion.identity ) as Transform;
        clone.parent = parent;
        clone.localRotation = rtnX270;
        HitFx           hit = clone.GetComponent<HitFx>();
        hit.longMode = longMode;
        return hit;
    }

    /// <summary>
    /// comboUp小ルーチン
    /// </summary>
    protected void ComboUp()
    {
        comboCount++;
        comboMsg.SetValue( comboCount, judgeIdx );
        comboMsg2.SetValue( comboCount, judgeIdx );
        // Below 6 the multiplier rises by 1 every comboCountMax hits, and the step to 6 becomes
        // fever: x10 for 10 s. For example, in mode 1 starting from x1, fever comes after 100
        // unbroken hits (5 steps of 20).
        if (scoreMag < 6) {
            comboThis++;
            if (comboThis >= comboCountMax) {
                comboThis = 0;
                scoreMag++;
                if (scoreMag == 6) {
                    CancelInvoke( "CancelCombo" );
                    Invoke( "CancelCombo", 10.0f );
                    // Stored so DoResume can re-arm the remaining fever time, since DoPause
                    // cancels the Invoke.
                    timeFeverEnd = timeProg + 10.0f;
                    scoreMag = 10;
                    Global.isFever = true;
                    HndlFeverChg();
                }
                scoreMagScript.SetValue( scoreMag );
                scoreMagScript2.SetValue( scoreMag );
            }
        }
    }

    /// <summary>
    /// ComboDown小ルーチン
    /// </summary>
    protected void ComboDown()
    {
        // Any miss resets the combo, the step count and the multiplier to x1, and ends fever.
        comboCount = 0;
        comboThis = 0;
        comboMsg.SetValue( comboCount, 0 );
        comboMsg2.SetValue( comboCount, 0 );
        if (Global.isFever) {
            Global.isFever = false;
            HndlFeverChg();
        }
        scoreMag = 1;
        scoreMagScript.SetValue( scoreMag );
        scoreMagScript2.SetValue( scoreMag );
    }

    /// <summary>
    /// FEVER中断ルーチン
    /// </summary>
    private void CancelCombo()
    {
        // Fever timeout drops the multiplier to x5, so one more run of comboCountMax hits reaches
        // fever again.
        if (Global.isFever) {
            comboThis = 0;
            scoreMag = 5;
            Global.isFever = false;
            HndlFeverChg();
            scoreMagScript.SetValue( scoreMag );
            scoreMagScript2.SetValue( scoreMag );
        }
    }

    private void DoPause()
    {
        audioSrc.Pause();
        // Only the first call saves the state and the audio time; later calls just pause the audio
        // again.
        if (playStatus != PLAYSTATUS.PAUSE) {
            timePause = audioSrc.time;
            playStatusBack = playStatus;
            playStatus = PLAYSTATUS.PAUSE;
            CancelInvoke( "CancelCombo" );
        }
    }

    private void DoResume()
    {
        if (playStatus == PLAYSTATUS.PAUSE) {
            playStatus = playStatusBack;
			// Only PLAYING rewinds the audio to the paused time and resyncs timeProg; other states
			// resume with timeProg unchanged, as Update does not advance it while paused.
			if (playStatus == PLAYSTATUS.PLAYING) {
				audioSrc.time = timePause;
				timeProg = audioSrc.time;
				audioSrc.Play();
			}
            // Re-arms fever with its remaining time, e.g. paused with 4 s left gives 4 s more.
            if (Global.isFever)
                Invoke( "CancelCombo", timeFeverEnd - timeProg );
        }
    }

    private void OnApplicationPause(bool pause)
    {
        // Enters pause for both suspend and resume calls, so play continues only through the
        // resume button.
        DoPause();
    }

    private float       timePause;
    private float       timeFeverEnd;

    private void OnGUI()
    {
        Texture2D       img;
        Vector2         size;

        // Pause overlay: a full-screen background, a left button that returns to MusicLoading with
        // playScene off, and a right button that resumes. Both sit at 62% of screen height, the
        // left starting at 1/5 of the width and the right ending at 4/5; sizes are the button
        // texture times scrRatio.
        if (playStatus == PLAYSTATUS.PAUSE) {
            Rect		    rect = new Rect( 0, 0, scrWidth, scrHeight );
            GUI.DrawTexture( rect, texPauseBg, ScaleMode.StretchToFill );

            float           posX = scrWidth / 5;
            float           posY = scrHeight * 0.62f;

            img = btnPauses[0].normal.background;
            size.x = img.width * scrRatio;
            size.y = img.height * scrRatio;
            if (GUI.Button( new Rect( posX, posY, size.x, size.y ), string.Empty, btnPauses[0] )) {
                PlayUi();
                MusicLoading.playScene = false;
                Application.LoadLevel( "MusicLoading" );
            }

            img = btnPauses[1].normal.background;
            size.x = img.width * scrRatio;
            size.y = img.height * scrRatio;
            posX = scrWidth * 4 / 5 - size.x;
            if (GUI.Button( new Rect( posX, posY, size.x, size.y ), string.Empty, btnPauses[1] )) {
                PlayUi();
                DoResume();
            }
        } else {
            // While not paused, a single pause button is centred near the top of the screen.
            img = btnPauses[2].normal.background;
            size.x = img.width * scrRatio;
            size.y = img.height * scrRatio;
            float           posX = scrWidth / 2 - size.x / 2;
            float           posY = scrHeight / 30;
            if (GUI.Button( new Rect( posX, posY, size.x, size.y ), string.Empty, btnPauses[2] )) {
                PlayUi();
                DoPause();
            }
        }
    }

    private void PlayUi()
    {
        audioSe.PlayOneShot( acUi );
    }

    protected abstract void HndlFeverChg();
}
