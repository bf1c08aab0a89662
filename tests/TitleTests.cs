/*
 * Covers the Title scene: login without notices, notice paging by swipe, an unreachable server and
 * an empty device id, checking the scene that follows or whether the game quits.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class TitleTests
{
    [Fact]
    public void LoginWithNoNoticesTakesCoinsAndUserIdThenGoesToMusicSelect()
    {
        string dir = Path.Combine(Path.GetTempPath(), "rt-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        // Emptying the notice list lets login go straight to MusicSelect.
        File.WriteAllText(Path.Combine(dir, "catalog.json"), File.ReadAllText(Path.Combine(Game.data, "catalog.json"))
            .Replace("[\"notice1.png\", \"notice2.png\"]", "[]"));
        Game game = new Game("Title", true, Game.StartServer(dir));
        game.Do("wait 0.2");
        Assert.True(game.Printed("{\"result\":true,\"coin\":1000"));
        Assert.Equal(1000, Global.mCoin);
        // Only a lower bound on the user id is checked.
        Assert.True(Global.mUserId >= 1000);
        Assert.Equal("MusicSelect", Engine.levelName);
    }

    [Fact]
    public void NoticesAreFetchedAsShownAndASwipeTurnsThePage()
    {
        Game game = new Game("Title");
        game.Do("wait 0.2");
        string first = game.Screen();
        Assert.Contains("texture getnotice [0 0 800 480]", first);
        Assert.Contains("pageIndis[1] [376", first);
        // A swipe from x 600 to x 300 turns to the next page, moving the second page indicator
        // from x 376 to x 408.
        game.Do("down 0 600 240", "move 0 300 240", "up 0", "wait 1");
        string second = game.Screen();
        Assert.Contains("pageIndis[1] [408", second);
        // After the swipe the first notice sits at -800 and the next one at 0, each fetched with
        // getnotice.
        Assert.Contains("texture getnotice [-800 0 800 480]", second);
        Assert.Contains("texture getnotice [0 0 800 480]", second);
        game.Tap("button btnClose").Do("wait 0.1");
        Assert.Equal("MusicSelect", Engine.levelName);
    }

    [Fact]
    public void ServerUnreachableShowsTheNetErrorAndCloseQuits()
    {
        Game game = new Game("Title", false);
        game.Do("wait 0.2");
        Assert.Contains("texture texNetError", game.Screen());
        game.Tap("button btnClose");
        Assert.True(Engine.quit);
    }

    [Fact]
    public void AnEmptyDeviceIdQuitsAtOnce()
    {
        Game game = new Game();
        // Set after the Game is built and before Title loads, so the scene sees the empty id and
        // quits before any login is printed.
        Environment.SetEnvironmentVariable("RT_UDID", "");
        game.Load("Title");
        Assert.True(Engine.quit);
        Assert.False(game.Printed("Login"));
    }
}
