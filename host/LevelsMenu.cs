// The menu levels (Unity's scenes): MusicSelect, MusicLoading, Result, Failure, Clear, Help, Intro and
// ToMusicSelect, built in code; every placeholder is named after the field it fills. Sizes are pixels of the
// 800x480 screen the layout was made for.
using UnityEngine;

public static partial class Levels
{
    // The character carousel and its menus. The camera looks along +z at the "Select" pivot; the mesh
    // buttons (ModeBtns, HomePivot) are children of the camera one unit in front of it, so that they follow it
    // to posCamera2 and stay away from the characters on the screen.
    static partial void BuildMusicSelect()
    {
        GameObject cam = Build.Camera(0, 0.4f, -3.5f);
        Camera camera = cam.GetComponent<Camera>();
        MusicSelect ms = cam.AddComponent<MusicSelect>();
        Build.Base(ms);
        ms.skin = new GUISkin { name = "skin" };
        ms.texRanks = Build.Texs("texRanks", 7, 60, 40);
        ms.bgList = Build.Tex("bgList", 480, 480);
        ms.label1 = Label("label1");
        ms.label2 = Label("label2");
        ms.label3 = Label("label3");
        ms.labelStar = Label("labelStar");
        ms.btnsTop = Build.Styles("btnsTop", 2, 120, 64);
        ms.btnLanes = Build.Styles("btnLanes", 4, 150, 70);
        ms.btnCates = Build.Styles("btnCates", 3, 140, 50);
        ms.btnModes = Build.Styles("btnModes", 3, 240, 70);
        ms.lblCoin = Label("lblCoin");
        ms.lblCoin.normal.textColor = new Color(1, 0.8f, 0);
        ms.lblValue = Label("lblValue");
        ms.texPoint = Build.Tex("texPoint", 120, 50);
        ms.texFrames = Build.Texs("texFrames", 3, 96, 96);
        ms.texDiffiTitle = Build.Tex("texDiffiTitle", 300, 50);
        ms.btnBack = Build.Style("btnBack", 100, 60);
        ms.texHome = Build.Tex("texHome", 100, 60);
        ms.fonts = Build.Fonts("fonts", 3);
        ms.texModeFrame = Build.Tex("texModeFrame", 150, 300);
        ms.btnShops = Build.Styles("btnShops", 2, 140, 50);
        ms.texLoading = Build.Tex("texLoading", 88, 88);
        ms.btnFacebook = Build.Style("btnFacebook", 60, 60);
        ms.btnList = Build.Style("btnList", 440, 100);
        ms.btnListOn = Build.Style("btnListOn", 440, 100);
        ms.albumTexture = Build.Tex("albumTexture", 180, 180);
        ms.texsCaption = Build.Texs("texsCaption", 2, 240, 48);
        ms.caption = Build.GuiTex(Build.Obj("Caption"), ms.texsCaption[0], 0.5f, 1, new Rect(-120, -48, 240, 48));
        ms.btnClose = Build.Style("btnClose", 120, 60);
        ms.btnLeft = Build.Style("btnLeft", 50, 50);
        ms.btnRight = Build.Style("btnRight", 50, 50);
        ms.texCoins = Build.Texs("texCoins", 5, 240, 60);
        ms.texCoinsKr = Build.Texs("texCoinsKr", 5, 240, 60);
        ms.texCoin = Build.Tex("texCoin", 200, 110);
        ms.btnBuy = Build.Style("btnBuy", 90, 44);
        ms.btnPlay = Build.Style("btnPlay", 90, 44);
        ms.btnPreplay = Build.Style("btnPreplay", 90, 44);
        ms.btnDetails = Build.Styles("btnDetails", 3, 80, 40);
        ms.btnSpeed = Build.Styles("btnSpeed", 4, 100, 50);
        ms.btnVibrate = Build.Style("btnVibrate", 100, 60);
        ms.btnSpeedToggle = Build.Styles("btnSpeedToggle", 4, 80, 40);
        ms.texSpeed = Build.Tex("texSpeed", 60, 30);
        ms.tstoreBg = Build.Tex("tstoreBg", 640, 400);
        ms.tstoreBtns = Build.Styles("tstoreBtns", 2, 100, 50);
        ms.tstoreOtpBg = Build.Tex("tstoreOtpBg", 640, 400);
        ms.tstoreOtpBtns = Build.Styles("tstoreOtpBtns", 12, 70, 70);
        ms.tstoreLabel = Label("tstoreLabel");
        ms.tstoreTcashBtn = Build.Style("tstoreTcashBtn", 60, 30);

        // The carousel: three characters, each with a collider to tap and a default animation.
        GameObject select = Build.Obj("Select");
        CharSelect charSelect = select.AddComponent<CharSelect>();
        charSelect.preChars = new Transform[3];
        for (int i = 0; i < 3; i++)
        {
            string name = "preChars[" + i + "]";
            GameObject ch = Build.Prefab(name);
            Build.Quad(ch, Build.Tex(name, 256, 256));
            Build.Box(ch, 0.6f, 1, 0.6f).center = new Vector3(0, 0.5f, 0);
            Build.Anim(ch, "idle");
            charSelect.preChars[i] = ch.transform;
        }
        GameObject charName = Build.Obj("CharName", null, 0, -0.15f, -1.2f);
        Build.Quad(charName);
        charName.AddComponent<CharName>().names = Build.Texs("names", 3, 256, 64);

        Build.Obj("Iap").AddComponent<IapDelegate>();

        GameObject music = Build.Obj("Music");
        AudioSource bgm = music.AddComponent<AudioSource>();
        bgm.clip = Build.Clip("menuMusic", 60);
        bgm.loop = true;
        bgm.Play();
        GameObject pre = Build.Obj("Prelisten");
        pre.AddComponent<AudioSource>();
        pre.AddComponent<Prelisten>().audioSrcBg = bgm;

        GameObject lane = Build.Obj("LaneSelect");
        LaneSelect laneSelect = lane.AddComponent<LaneSelect>();
        laneSelect.texLanes = Build.Texs("texLanes", 3, 160, 40);
        Build.GuiTex(lane, laneSelect.texLanes[0], 0.5f, 1, new Rect(-80, -100, 160, 40));

        // Mesh lane buttons in a row at the bottom left (ModeBtns.Start moves the row to the left edge),
        // centres at x 165, 215, 265, 315 and y 440 on the screen; 1 px is 0.0024 units one unit away.
        GameObject modeBtns = Build.Obj("ModeBtns", cam.transform, 0, -0.481f, 1);
        modeBtns.AddComponent<ModeBtns>();
        int[] lanes = { 1, 4, 5, 6 };
        for (int i = 0; i < lanes.Length; i++)
        {
            ModeBtn btn = Build.Obj("ModeBtn" + lanes[i], modeBtns.transform, 0.397f + 0.1203f * i, 0, 0).AddComponent<ModeBtn>();
            btn.mLane = lanes[i];
            MeshButton(btn, camera, 3, 0.11f);
        }
        // HomePivot.Start puts it 0.3 units right and down of the top left corner: (125, 125) on the screen.
        GameObject homePivot = Build.Obj("HomePivot", cam.transform, 0, 0, 1);
        homePivot.AddComponent<HomePivot>().cameraToUse = camera;
        MeshButton(Build.Obj("HomeBtn", homePivot.transform).AddComponent<HomeBtn>(), camera, 2, 0.12f);

        // The GUITexture back button at the top, right of btnBack: x 110..190, y 0..50.
        GameObject back = Build.Obj("BackBtn");
        BackBtn backBtn = back.AddComponent<BackBtn>();
        backBtn.texs = Build.Texs("BackBtn.texs", 2, 80, 50);
        Build.GuiTex(back, backBtn.texs[0], 0, 1, new Rect(110, -50, 80, 50));

        // Decoration.
        GameObject border = Build.Obj("BorderPivot", null, 0, 0.5f, 2);
        border.AddComponent<BorderPivot>();
        Build.Quad(Build.Obj("Border", border.transform), Build.Tex("Border", 512, 512));
        GameObject activate = Build.Obj("Activate");
        Build.GuiTex(activate, Build.Tex("Activate", 200, 40), 0.5f, 0, new Rect(-100, 10, 200, 40)).enabled = false;
        activate.AddComponent<Activate>();
        GameObject stage = Build.Obj("Stage", null, 0, -0.05f, 1.5f);
        Test test = stage.AddComponent<Test>();
        test.testRen = Build.Quad(stage, Build.Tex("Stage", 512, 256));
        test.testTex = Build.Tex("testTex", 64, 64);
        Build.Anim(stage, "loop");
        Build.Bubble(Build.Obj("Bubble"), 0.2f);
        Build.Bubble(Build.Obj("Bubble"), 0.7f);
    }

    // A MeshBtn's textures, renderer and collider (a square of the given side, facing the camera).
    static void MeshButton(MeshBtn btn, Camera camera, int texs, float side)
    {
        btn.texs = Build.Texs(btn.name + ".texs", texs, 64, 64);
        btn.cameraToUse = camera;
        Build.Quad(btn.gameObject, btn.texs[0]);
        Build.Box(btn.gameObject, side, side, 0.02f);
    }

    static GUIStyle Label(string name)
    {
        GUIStyle style = new GUIStyle(name, null);
        style.normal.textColor = Color.white;
        return style;
    }

    // Downloads the song (or goes back to MusicSelect) with the tip and progress bar.
    static partial void BuildMusicLoading()
    {
        MusicLoading ml = Build.Camera(0, 0, -10).AddComponent<MusicLoading>();
        Build.Base(ml);
        ml.lblTip = Label("lblTip");
        ml.texTip = Build.Tex("texTip", 800, 80);
        ml.texProgress = Build.Texs("texProgress", 2, 400, 30);
        ml.fonts = Build.Fonts("fonts", 1);
    }

    // The result panel: 3D texts and pictures on the right, List and Retry on the left.
    static partial void BuildResult()
    {
        Result result = Build.Camera(0, 0, -10).AddComponent<Result>();
        Build.Base(result);
        result.texRanks = Build.Texs("texRanks", 7, 128, 128);
        result.lanes = Build.Texs("lanes", 4, 128, 48);
        result.speeds = Build.Texs("speeds", 4, 128, 48);
        result.modes = Build.Texs("modes", 3, 128, 48);
        result.btnList = Build.Style("btnList", 200, 70);
        result.btnRetry = Build.Style("btnRetry", 200, 70);
        result.renRank = Build.Quad(Build.Obj("renRank", null, 6, 2, 0));
        result.albumIcon = Build.Quad(Build.Obj("albumIcon", null, -1, 2.5f, 0));
        result.title = Texts("title", 3, 1, 3.5f);
        result.tmScores = Texts("tmScores", 2, 2, 1);
        result.tmNotes = Texts("tmNotes", 4, 2, -1);
        result.mode = new Renderer[3];
        for (int i = 0; i < 3; i++) result.mode[i] = Build.Quad(Build.Obj("mode[" + i + "]", null, 1 + 2 * i, -4, 0));
    }

    // TextMesh objects named field[i], one under another from (x, y).
    static TextMesh[] Texts(string field, int count, float x, float y)
    {
        TextMesh[] texts = new TextMesh[count];
        for (int i = 0; i < count; i++) texts[i] = Build.Text(Build.Obj(field + "[" + i + "]", null, x, y - 0.7f * i, 0));
        return texts;
    }

    static partial void BuildFailure()
    {
        Failure failure = Build.Camera(0, 0, -10).AddComponent<Failure>();
        Build.Base(failure);
        failure.texBg = Build.Tex("texBg", 800, 480);
        failure.btns = Build.Styles("btns", 2, 200, 70);
    }

    static partial void BuildClear()
    {
        Build.Obj("Clear").AddComponent<Clear>();
    }

    static partial void BuildHelp()
    {
        Help help = Build.Camera(0, 0, -10).AddComponent<Help>();
        Build.Base(help);
        help.pages = Build.Texs("pages", 3, 800, 480);
        help.pageIndis = Build.Texs("pageIndis", 2, 16, 16);
        help.btnBack = Build.Style("btnBack", 100, 60);
    }

    static partial void BuildIntro()
    {
        Intro intro = Build.Camera(0, 0, -10).AddComponent<Intro>();
        intro.btns = Build.Styles("btns", 2, 200, 80);
        intro.pages = Build.Texs("pages", 3, 700, 400);
        intro.pageIndis = Build.Texs("pageIndis", 2, 16, 16);
    }

    static partial void BuildToMusicSelect()
    {
        Build.Obj("ToMusicSelect").AddComponent<ToMusicSelect>();
    }
}
