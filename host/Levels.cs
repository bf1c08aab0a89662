// The levels (Unity's scenes) the scripts load, each built in code by its builder.
using UnityEngine;

public static partial class Levels
{
    public static void Register()
    {
        // Title is passed as a method group. The other levels are wrapped in lambdas because C#
        // cannot make a delegate from a partial method that has no implementing declaration.
        Engine.RegisterLevel("Title", BuildTitle);
        Engine.RegisterLevel("MusicSelect", () => BuildMusicSelect());
        Engine.RegisterLevel("MusicLoading", () => BuildMusicLoading());
        Engine.RegisterLevel("PlayTap", () => BuildPlayTap());
        Engine.RegisterLevel("PlayRun", () => BuildPlayRun());
        Engine.RegisterLevel("Result", () => BuildResult());
        Engine.RegisterLevel("Failure", () => BuildFailure());
        Engine.RegisterLevel("Clear", () => BuildClear());
        Engine.RegisterLevel("Help", () => BuildHelp());
        Engine.RegisterLevel("Intro", () => BuildIntro());
        Engine.RegisterLevel("ToMusicSelect", () => BuildToMusicSelect());
    }

    /// <summary>
    /// Calls to a partial method with no implementation are removed. If one of these has no body,
    /// its level loads with nothing built.
    /// </summary>
    static partial void BuildMusicSelect();
    static partial void BuildMusicLoading();
    static partial void BuildPlayTap();
    static partial void BuildPlayRun();
    static partial void BuildResult();
    static partial void BuildFailure();
    static partial void BuildClear();
    static partial void BuildHelp();
    static partial void BuildIntro();
    static partial void BuildToMusicSelect();

    // Title: logs in, shows the notices, or the net-error picture.
    static void BuildTitle()
    {
        GameObject cam = Build.Camera(0, 0, -10);
        // Title sits on the camera object, next to the AudioSource that Build.Camera added.
        Title title = cam.AddComponent<Title>();
        Build.Base(title);
        title.texNetError = Build.Tex("texNetError", 800, 480);
        title.btnClose = Build.Style("btnClose", 120, 60);
        title.pageIndis = Build.Texs("pageIndis", 2, 16, 16);
        // This bubble is placed in the level itself at x 0.3, apart from the bubble prefab that
        // Build.Base sets up.
        Build.Bubble(Build.Obj("Bubble"), 0.3f);
    }
}
