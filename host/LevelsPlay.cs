// The play levels: PlayTap (Running, 4-6 lanes) and PlayRun (RunningRun, Rhythm Run), with their prefabs and HUD.
using System.Linq;
using UnityEngine;

public static partial class Levels
{
    // PlayTap: the lanes' tracks run along +z, the camera looks down them from behind; a note reaches the
    // judge bar (z 0) when its time comes, and a tap on a track's Board (collider at z 0) judges that lane.
    static partial void BuildPlayTap()
    {
        // The pivot sits at the origin, so the camera's offset from it equals its world position.
        // Whatever is done to cameraPivot carries the camera with it.
        GameObject pivot = Build.Obj("CameraPivot");
        // The camera is 4 units up and 5 behind the judge bar (z 0), tilted 30° down along the
        // tracks.
        GameObject cam = Build.Camera(0, 4, -5, 30);
        cam.transform.parent = pivot.transform;
        GameObject go = Build.Obj("Running");
        // PlayTap and Running share one object.
        go.AddComponent<PlayTap>();
        Running run = go.AddComponent<Running>();
        // PlayBase takes the camera's AudioSource, which Build.Camera added, as the sound-effect
        // source, and puts the HUD under the camera.
        PlayBase(run, cam);
        run.cameraPivot = pivot.transform;

        // preTrack is a prefab. Copying it with Instantiate brings its Board and BoardHit children
        // along.
        GameObject track = Build.Prefab("preTrack");
        Build.Quad(track, Build.Tex("preTrack"));
        // The Board sits 14 units back along the track's own z. Its flat 1 x 0.1 x 2 box is what a
        // tap's raycast hits.
        GameObject board = Build.Obj("Board", track.transform, 0, 0, -14);
        Build.Quad(board, Build.Tex("Board"));
        Build.Box(board, 1, 0.1f, 2);
        Board b = board.AddComponent<Board>();
        // BoardHit is raised by 0.01 so its quad lies just above the Board's.
        GameObject hit = Build.Obj("BoardHit", board.transform, 0, 0.01f, 0);
        Build.Quad(hit, Build.Tex("boardHit"));
        b.boardHit = hit.AddComponent<BoardHit>();
        run.preTrack = track.transform;
        // Both side lights are built by PlayLight as thin, long prefabs.
        run.preLeftLight = PlayLight("preLeftLight");
        run.preRightLight = PlayLight("preRightLight");

        GameObject group = Build.Prefab("preNoteGroup");
        // PlayRun tags its note-group prefab with the same "note" tag.
        group.tag = "note";
        group.AddComponent<NoteGroup>();
        run.preNoteGroup = group.transform;
        run.preNote = PlayNote();
        GameObject pattern = Build.Prefab("prePattern");
        Build.Quad(pattern);
        pattern.AddComponent<FadeDestroy>().phase1end = 4; // fades out over the notes' way down
        run.prePattern = pattern.transform;
        // There are three pattern pictures, each 256x256.
        run.imgPatterns = Build.Texs("imgPatterns", 3, 256, 256);

        GameObject bar = Build.Obj("JudgeBar");
        Build.Quad(bar, Build.Tex("judgeBar"));
        run.judgeBar = bar.transform;
        // JudgeLine and JudgeLineFail are children of JudgeBar, so they move with it.
        GameObject line = Build.Obj("JudgeLine", bar.transform);
        Build.Quad(line, Build.Tex("judgeLine"));
        run.judgeLine = line.AddComponent<JudgeLine>();
        GameObject fail = Build.Obj("JudgeLineFail", bar.transform);
        Build.Quad(fail, Build.Tex("judgeLineFail"));
        run.judgeLineFail = fail.AddComponent<FadeOut>();

        // The jacket behind the lanes.
        GameObject bg = Build.Obj("Bg");
        // As with preBg in Build.Base, scale one and a zero inset at (0.5, 0.5) make this picture
        // fill the screen.
        Build.GuiTex(bg, Build.Tex("Bg", 256, 256), 0.5f, 0.5f, new Rect(0, 0, 0, 0)).transform.localScale = Vector3.one;
        bg.AddComponent<Bg>();
    }

    // PlayRun: the camera looks along -z, so the level (moving to +x) comes from the right towards the
    // character and the timing cursor on the left; swipes move the level up or down.
    static partial void BuildPlayRun()
    {
        // The camera stands at x -14, z 20. The 180° turn about y replaces the rotation
        // Build.Camera set, so it looks along -z.
        GameObject cam = Build.Camera(-14, 0, 20);
        cam.transform.localRotation = Quaternion.Euler(0, 180, 0);
        GameObject go = Build.Obj("RunningRun");
        RunningRun run = go.AddComponent<RunningRun>();
        PlayBase(run, cam);

        GameObject note = Build.Prefab("preNote");
        Build.Quad(note, Build.Tex("preNote"));
        // The note and its Line and Indi children each carry a ParticleEmitter, and all of them
        // are copied with the prefab.
        note.AddComponent<ParticleEmitter>();
        NoteRun n = note.AddComponent<NoteRun>();
        n.texUp = Build.Tex("texUp");
        n.texLong = Build.Tex("texLong");
        n.texLong2 = Build.Tex("texLong2");
        foreach (string child in new[] { "Line", "Indi" })
        {
            GameObject c = Build.Obj(child, note.transform);
            Build.Quad(c, Build.Tex(child));
            c.AddComponent<ParticleEmitter>();
        }
        run.preNote = note.transform;
        GameObject group = Build.Prefab("preNoteGroup");
        group.tag = "note";
        group.AddComponent<NoteGroupRun>();
        run.preNoteGroup = group.transform;

        GameObject cursor = Build.Obj("TimingCursor");
        Animation anim = cursor.AddComponent<Animation>();
        // These clips last 0.2 seconds, not the 0.5 that Build.Anim gives. "touch" is added first,
        // so it becomes the default clip.
        foreach (string clip in new[] { "touch", "release", "long note" }) anim.AddClip(new AnimationClip(clip, 0.2f), clip);
        foreach (string child in new[] { "Ring", "Dot" }) Build.Quad(Build.Obj(child, cursor.transform), Build.Tex(child));
        run.timingCursor = cursor.transform;
        run.hitFx = PlayFx("HitFx").transform;
        run.touchFx = PlayFx("TouchFx").transform;

        // The characters are prefabs. CharPivot at (-7, -1.5, 5) is given to RunningRun as
        // charParent.
        run.charParent = Build.Obj("CharPivot", null, -7, -1.5f, 5).transform;
        run.chars = new Transform[3];
        for (int i = 0; i < 3; i++) run.chars[i] = PlayChar("chars[" + i + "]");

        // The stage: background and ambient planes, the road, and BgRun's passing objects.
        GameObject stage = Build.Obj("Stage", null, -14, 0, -20);
        // BgBg and BgAmbi are handed to BgRun below, along with the textures in bgtexs.
        Renderer bgBg = Build.Quad(Build.Obj("BgBg", stage.transform));
        GameObject ambi = Build.Obj("BgAmbi", stage.transform, 0, 0, 2);
        Renderer bgAmbi = Build.Quad(ambi);
        // There are two materials. The second is named "ambient", and Renderer.material still
        // refers to the first.
        bgAmbi.materials = new Material[] { new Material(), new Material { name = "ambient" } };
        ambi.AddComponent<AmibientToggler>();
        // The road is a child of Ground at (-14, -4, 5), below the level.
        GameObject road = Build.Obj("Road", Build.Obj("Ground", null, -14, -4, 5).transform);
        Build.Quad(road, Build.Tex("Road"));
        road.AddComponent<FakeRun>();
        GameObject objs = Build.Obj("BgRun", null, -40, 0, -10);
        BgRun bgRun = objs.AddComponent<BgRun>();
        bgRun.bgBg = bgBg;
        bgRun.bgAmbi = bgAmbi;
        // These four values (yPos 5, zPos 5, speed 10, freq 0.5) are BgRun's settings for its
        // passing objects.
        bgRun.yPos = 5;
        bgRun.zPos = 5;
        bgRun.speed = 10;
        bgRun.freq = 0.5f;
        bgRun.bgtexs = new BgRun.BgTex[2];
        // There are two texture sets, each with a bg, an ambi and three 64x64 obj textures.
        for (int i = 0; i < 2; i++)
            bgRun.bgtexs[i] = new BgRun.BgTex { bg = Build.Tex("bgtexs[" + i + "].bg"), ambi = Build.Tex("bgtexs[" + i + "].ambi"),
                obj = Build.Texs("bgtexs[" + i + "].obj", 3) };
        // This prefab, named "prefab", is the passing object BgRun uses. It carries SelfDestroy.
        GameObject passing = Build.Prefab("prefab");
        Build.Quad(passing);
        passing.AddComponent<SelfDestroy>();
        bgRun.prefab = passing.transform;
    }

    // What both play levels share: BgBase's assets, the music and effect sources, the pause picture and
    // buttons, the hit effects and the HUD (on the camera).
    static void PlayBase(RunningBase run, GameObject cam)
    {
        Build.Base(run);
        // Build.Base has already built the preBg prefab; only this reference is cleared.
        run.preBg = null;   // the play levels have their own background
        // The music gets its own object. The camera's source, which BgBase.PlayUi also plays on,
        // serves for effects.
        run.audioSrc = Build.Obj("Music").AddComponent<AudioSource>();
        run.audioSe = cam.GetComponent<AudioSource>();
        run.texPauseBg = Build.Tex("texPauseBg", 800, 480);
        // Three pause buttons, each 96x64.
        run.btnPauses = Build.Styles("btnPauses", 3, 96, 64);

        GameObject fx = Build.Prefab("preHitFx");
        Build.Quad(fx);
        fx.AddComponent<HitFx>().texs = Build.Texs("HitFx.texs", 4);
        run.preHitFx = fx.transform;
        GameObject circle = Build.Prefab("preHitCircle");
        Build.Quad(circle);
        // Three colours are given: reddish, greenish and bluish.
        circle.AddComponent<HitCircle>().colors = new[] { new Color(1, 0.5f, 0.5f), new Color(0.5f, 1, 0.5f), new Color(0.5f, 0.5f, 1) };
        run.preHitCircle = circle.transform;

        Transform c = cam.transform;
        // The HUD objects are camera children 3 units in front of it. Score is top right at (2.6,
        // 1.5), and the magnifiers are at the opposite corners.
        GameObject score = Build.Obj("Score", c, 2.6f, 1.5f, 3);
        Score s = score.AddComponent<Score>();
        s.texs = Build.Texs("Score.texs", 11, 32, 32);
        s.rens = new Renderer[7];
        // This makes seven renderers in a row, at x 0, -0.2, and so on down to -1.2, relative to
        // Score.
        for (int i = 0; i < 7; i++) s.rens[i] = Build.Quad(Build.Obj("rens[" + i + "]", score.transform, -0.2f * i));
        run.scoreScript = s;
        run.scoreMagScript = PlayMag("ScoreMag", c, -2.6f, 1.5f);
        run.scoreMagScript2 = PlayMag("ScoreMag2", c, 2.6f, -1.5f);
        GameObject hp = Build.Obj("HpBar", c, -2.6f, 0, 3);
        // The four UV corners are set in the order (0,0), (1,0), (0,1), (1,1) before the bar's
        // quad and HpBar are added.
        hp.AddComponent<MeshFilter>().mesh.uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) };
        Build.Quad(hp, Build.Tex("HpBar"));
        run.hpBarScript = hp.AddComponent<HpBar>();
        GameObject msg = Build.Obj("JudgeMsg", c, 0, 0.6f, 3);
        Build.Quad(msg);
        run.judgeMsg = msg.AddComponent<JudgeMsg>();
        // JudgeMsg gets 15 textures, each 128x32.
        run.judgeMsg.texs = Build.Texs("JudgeMsg.texs", 15, 128, 32);
        // Combo sits above the centre (y 0.2, goUp true) and Combo2 below it (y -0.2, goUp false).
        run.comboMsg = PlayCombo("Combo", c, 0.2f, true);
        run.comboMsg2 = PlayCombo("Combo2", c, -0.2f, false);
    }

    static ScoreMag PlayMag(string name, Transform cam, float x, float y)
    {
        GameObject go = Build.Obj(name, cam, x, y, 3);
        Build.Quad(go);
        ScoreMag mag = go.AddComponent<ScoreMag>();
        mag.texs = Build.Texs(name + ".texs", 6, 32, 32);
        return mag;
    }

    static Combo PlayCombo(string name, Transform cam, float y, bool goUp)
    {
        GameObject go = Build.Obj(name, cam, 0, y, 3);
        Build.Text(go);
        Combo combo = go.AddComponent<Combo>();
        combo.goUp = goUp;
        return combo;
    }

    static Transform PlayLight(string name)
    {
        GameObject go = Build.Prefab(name);
        // A scale of 0.1 x 1 x 3 makes the light a narrow strip stretched along z.
        go.transform.localScale = new Vector3(0.1f, 1, 3);
        Build.Quad(go, Build.Tex(name));
        go.AddComponent<SideLight>();
        return go.transform;
    }

    // The tap note: Head, Line and Saucer (their LinePop starts once the note is hit), the multi-hit count.
    static Transform PlayNote()
    {
        // This shares the name "preNote" with PlayRun's note, but each level builds its own.
        GameObject go = Build.Prefab("preNote");
        Note note = go.AddComponent<Note>();
        Build.Quad(Build.Obj("Head", go.transform), Build.Tex("Head"));
        foreach (string name in new[] { "Line", "Saucer" })
        {
            GameObject part = Build.Obj(name, go.transform);
            Build.Quad(part, Build.Tex(name));
            // LinePop starts disabled on both Line and Saucer.
            part.AddComponent<LinePop>().enabled = false;
        }
        // TextPivot lifts the count 0.3 above the note. Its Board sits 0.01 behind the text and
        // carries a FadeOut.
        GameObject pivot = Build.Obj("TextPivot", go.transform, 0, 0.3f, 0);
        GameObject text = Build.Obj("Text", pivot.transform);
        Build.Text(text);
        text.AddComponent<MultiNum>();
        GameObject board = Build.Obj("Board", pivot.transform, 0, 0, 0.01f);
        Build.Quad(board, Build.Tex("TextBoard"));
        board.AddComponent<FadeOut>();

        GameObject pop = Build.Prefab("preHeadPop");
        Build.Quad(pop, Build.Tex("preHeadPop"));
        pop.AddComponent<HeadPop>();
        note.preHeadPop = pop.transform;
        // Every head and line set has two textures, each with a fever counterpart where one
        // exists.
        note.lines = Build.Texs("lines", 2);
        note.headSingle = Build.Texs("headSingle", 2);
        note.headSingleFever = Build.Texs("headSingleFever", 2);
        note.headConn = Build.Texs("headConn", 2);
        note.headConnFever = Build.Texs("headConnFever", 2);
        note.headLeft = Build.Texs("headLeft", 2);
        note.headLeftFever = Build.Texs("headLeftFever", 2);
        note.headRight = Build.Texs("headRight", 2);
        note.headRightFever = Build.Texs("headRightFever", 2);
        // Two colours: white and orange.
        note.colors = new[] { new Color(1, 1, 1), new Color(1, 0.6f, 0.2f) };
        return go.transform;
    }

    static GameObject PlayFx(string name)
    {
        GameObject go = Build.Obj(name);
        Build.Quad(go);
        // Each effect gets three 64x64 textures for TexToggler.
        go.AddComponent<TexToggler>().texs = Build.Texs(name + ".texs", 3);
        return go;
    }

    // A Rhythm Run character: its animations (and their fever twins), the booster and attack sprites.
    static Transform PlayChar(string name)
    {
        GameObject go = Build.Prefab(name);
        Build.Quad(go, Build.Tex(name));
        // These eight clips plus their eight "_fever" twins make 16 animation states.
        string[] clips = { "idle", "ready", "run", "attack_normal", "attack_quick", "line_up", "line_down", "dazzle" };
        // Concat puts the plain clips first, so "idle" becomes the default clip.
        Build.Anim(go, clips.Concat(clips.Select(clip => clip + "_fever")).ToArray());
        CharRun cr = go.AddComponent<CharRun>();
        cr.renBooster = PlayRen("Booster", go.transform);
        // The booster's particle emitter sits on the same object as its renderer.
        cr.emitterBooster = cr.renBooster.gameObject.AddComponent<ParticleEmitter>();
        cr.renAttack = PlayRen("Attack", go.transform);
        return go.transform;
    }

    static Renderer PlayRen(string name, Transform parent)
    {
        GameObject go = Build.Obj(name, parent);
        Renderer ren = Build.Quad(go);
        // Booster and Attack each get three textures for PlaySprite.
        go.AddComponent<PlaySprite>().textures = Build.Texs(name + ".textures", 3);
        return ren;
    }
}
