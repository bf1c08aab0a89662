/*
 * Drives the MusicSelect menu and the Help, Intro, Failure and ToMusicSelect levels with taps,
 * drags and keys aimed through the screen text. It then checks MusicSelect's fields, Global and
 * PlayerPrefs values, printed lines and the loaded level. Each test builds its own Game, which
 * resets the shared Global values and sets fresh data and cache folders. Most actions are followed
 * by a wait, so that moves and server replies have finished before the checks.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class MenuTests
{
    /// <summary>
    /// Looked up again on each read, so after a level reload it returns the MusicSelect of the new
    /// level and not an old one.
    /// </summary>
    static MusicSelect Ms { get { return Camera.main.GetComponent<MusicSelect>(); } }

    /// <summary>
    /// The x part of the centre that Game.At gives; for example, "400 240" gives 400.
    /// </summary>
    static float X(Game game, string what) { return float.Parse(game.At(what).Split(' ')[0]); }

    [Fact]
    public void TappingACharacterTurnsToItAndMakesItTheModeThenItOpensTheRunList()
    {
        Game game = new Game("MusicSelect");
        // The wait after the first tap gives the turn time to bring preChars[1] to the middle,
        // which the 390 to 410 range on its x checks. A second tap on the same character then
        // opens its song list.
        game.Do("wait 1").Tap("collider preChars[1]").Do("wait 1");
        Assert.Equal(1, Ms.mMode);
        Assert.Equal("names[1]", GameObject.Find("CharName").GetComponent<Renderer>().material.mainTexture.name);
        Assert.InRange(X(game, "collider preChars[1]"), 390, 410);
        game.Tap("collider preChars[1]").Do("wait 0.5");
        Assert.True(game.Printed("ReceiveList: 1 2"));
        Assert.Contains("label \"Gold Rush\"", game.Screen());
    }

    [Fact]
    public void ALaneAsksTheDifficultyThenListsItsSongsAndAModeBtnSwitchesTheLaneInTheList()
    {
        Game game = new Game("MusicSelect");
        // A lane tap first shows the difficulty choice (mDiffiSelect). Only the mode tap after it
        // asks for the list that the ReceiveList line reports.
        game.Tap("button btnLanes[1]").Do("wait 0.5");
        Assert.True(Ms.mDiffiSelect);
        game.Tap("button btnModes[1]").Do("wait 0.5");
        string s = game.Screen();
        Assert.True(game.Printed("ReceiveList: 4 2"));
        Assert.Contains("label \"Free Step\"", s);
        Assert.DoesNotContain("Coin Groove", s);
        Assert.Contains("guitexture LaneSelect texLanes[0]", s);
        // ModeBtn5 changes the lane from inside the list: a new ReceiveList line is printed, the
        // lane picture goes from texLanes[0] to texLanes[1], and the songs of the earlier list are
        // gone.
        game.Tap("collider ModeBtn5").Do("wait 0.5");
        Assert.True(game.Printed("ReceiveList: 5 2"));
        Assert.Contains("guitexture LaneSelect texLanes[1]", game.Screen());
        Assert.DoesNotContain("Free Step", game.Screen());
    }

    [Fact]
    public void CategoriesShowAllFavoritesMostPlayedFirstAndPurchasedWithJackets()
    {
        // No level is loaded yet, so the play counts and coins below are set before MusicSelect
        // starts.
        Game game = new Game();
        PlayerPrefs.SetInt("play101", 1);
        PlayerPrefs.SetInt("play103", 4);
        Global.mCoin = 1000;
        game.Load("MusicSelect");
        game.Tap("button btnLanes[0]").Do("wait 0.5");
        string s = game.Screen();
        // Three texture lines and no texLoading mean that the jackets had arrived before the
        // check.
        Assert.Equal(3, s.Split('\n').Count(l => l.StartsWith("texture getdata")));
        Assert.DoesNotContain("texLoading", s);
        game.Tap("toggle btnCates[1]");
        s = game.Screen();
        Assert.DoesNotContain("Coin Groove", s);
        // Comparing the positions puts Gold Rush above Free Step in the favourites category, while
        // Coin Groove is left out of it.
        Assert.True(s.IndexOf("Gold Rush") < s.IndexOf("Free Step"));
        // Buying Coin Groove with the 1000 coins set above is what puts it in category
        // btnCates[2]; Free Step, which was not bought, stays out.
        game.Tap("toggle btnCates[0]").Tap("label \"Coin Groove\"").Do("wait 0.5").Tap("button btnBuy").Do("wait 0.3").Tap("button btnBack");
        game.Tap("toggle btnCates[2]");
        s = game.Screen();
        Assert.Contains("label \"Coin Groove\"", s);
        Assert.DoesNotContain("Free Step", s);
    }

    [Fact]
    public void ADragInsideTheListScrollsItWithoutOpeningASong()
    {
        // A server of its own with seven songs, 104 to 110, each using a copy of song 101's chart,
        // gives a list too long for one screen.
        string dir = Path.Combine(Path.GetTempPath(), "rt-tests", Path.GetRandomFileName());
        string songs = "";
        for (int id = 104; id < 111; id++)
        {
            Directory.CreateDirectory(Path.Combine(dir, "music", "" + id));
            File.Copy(Path.Combine(Game.data, "music", "101", "RREZ.txt"), Path.Combine(dir, "music", "" + id, "RREZ.txt"));
            songs += "{\"musicid\": " + id + ", \"title\": \"Song " + id + "\", \"artist\": \"a\", \"lvl\": 1},";
        }
        File.WriteAllText(Path.Combine(dir, "catalog.json"), "{\"songs\": [" + songs + "]}");
        Game game = new Game("MusicSelect", true, Game.StartServer(dir));
        game.Tap("button btnLanes[0]").Do("wait 0.5");
        Assert.DoesNotContain("Song 110", game.Screen());
        // The drag starts at y 300 inside the list and moves 100 pixels up. Afterwards the first
        // song has scrolled out and the last one in, and mPopup at 0 shows that releasing the
        // finger opened no song.
        game.Do("down 0 560 300", "move 0 560 250", "move 0 560 200", "up 0", "wait 1");
        Assert.DoesNotContain("Song 104", game.Screen());
        Assert.Contains("label \"Song 110\"", game.Screen());
        Assert.Equal(0, Ms.mPopup);
    }

    [Fact]
    public void BackBackBtnHomeBtnAndEscapeLeaveTheListAndEscapeThenQuits()
    {
        Game game = new Game("MusicSelect");
        // Each of the three back controls must take the open song list back to the mode select.
        foreach (string back in new[] { "button btnBack", "guitexture BackBtn", "collider HomeBtn" })
        {
            game.Tap("button btnLanes[0]").Do("wait 0.3").Tap(back).Do("wait 0.1");
            Assert.True(Ms.mModeSelect, back);
        }
        // btnLanes[1] followed by a mode goes straight to the list, without the character
        // colliders.
        game.Tap("button btnLanes[1]").Tap("button btnModes[0]").Do("wait 0.3");
        Assert.DoesNotContain("preChars", game.Screen());
        // Escape from the list returns to the mode select with Global.mLane at 1. Only a second
        // escape, made from the mode select, sets Engine.quit.
        game.Do("key escape", "wait 0.1");
        Assert.True(Ms.mModeSelect);
        Assert.Equal(1, Global.mLane);
        Assert.Contains("collider preChars[0]", game.Screen());
        Assert.DoesNotContain("LaneSelect", game.Screen());
        Assert.False(Engine.quit);
        game.Do("key escape");
        Assert.True(Engine.quit);
    }

    [Fact]
    public void VibrateAndSpeedAreKeptHelpGoesThroughClearAndFacebookPrintsItsUrl()
    {
        Game game = new Game("MusicSelect");
        // Vibrate is turned off and the speed is stepped once; the reload then shows both were
        // kept: the toggle is off, the speed is at index 1 and mSpeedRate is 1.5.
        game.Tap("toggle btnVibrate").Tap("button btnSpeedToggle[0]").Tap("button btnFacebook");
        Assert.True(game.Printed("OpenURL http://m.facebook.com/RevolutionTap"));
        game.Load("MusicSelect");
        Assert.Contains("toggle btnVibrate off", game.Screen());
        Assert.Contains("button btnSpeedToggle[1]", game.Screen());
        Assert.Equal(1.5f, Global.mSpeedRate);
        Assert.False(game.Printed("[vibrate]"));
        // Turning vibrate back on prints "[vibrate]" and stores 1 under "vibrate".
        game.Tap("toggle btnVibrate");
        Assert.True(game.Printed("[vibrate]"));
        Assert.Equal(1, PlayerPrefs.GetInt("vibrate"));
        // The first top button reaches Help by way of the Clear level, whose nextScene holds
        // "Help".
        game.Tap("button btnsTop[0]").Do("wait 0.1");
        Assert.Equal("Help", Clear.nextScene);
        Assert.Equal("Help", Engine.levelName);
    }

    [Fact]
    public void FailureListGoesToMusicSelectAndRetryLoadsTheSongAgain()
    {
        // btns[0] leaves for MusicSelect with playScene off. btns[1] turns it on again and goes
        // through MusicLoading to PlayRun, because Game left mLane at 1.
        Game game = new Game("Failure");
        game.Tap("button btns[0]").Do("wait 0.2");
        Assert.False(MusicLoading.playScene);
        Assert.Equal("MusicSelect", Engine.levelName);
        Global.mMusicId = 101;
        game.Load("Failure");
        game.Tap("button btns[1]");
        Assert.True(MusicLoading.playScene);
        Assert.Equal("MusicLoading", Engine.levelName);
        game.Do("wait 1");
        Assert.Equal("PlayRun", Engine.levelName);
    }

    [Fact]
    public void HelpPagesSwipeWithIndicatorsAndBackGoesToMusicSelect()
    {
        Game game = new Game("Help");
        // A drag to the left from x 600 to x 300 turns to page 1, which fills the 800 by 480
        // screen, and its indicator is placed at x 392.
        game.Do("down 0 600 240", "move 0 300 240", "up 0", "wait 1");
        Assert.Contains("texture pages[1] [0 0 800 480]", game.Screen());
        Assert.Contains("pageIndis[1] [392", game.Screen());
        game.Tap("button btnBack").Do("wait 0.2");
        Assert.Equal("MusicSelect", Engine.levelName);
    }

    [Fact]
    public void IntroTutorialSwipesAndItsCornerLeavesThenStartGoesToMusicSelect()
    {
        Game game = new Game("Intro");
        // btns[1] opens the tutorial, whose pages are 700 by 400 at 50,40 and not full screen. The
        // tap at 780,20 in the corner then closes it before btns[0] leads on.
        game.Tap("button btns[1]").Do("down 0 600 240", "move 0 300 240", "up 0", "wait 1");
        Assert.Contains("texture pages[1] [50 40 700 400]", game.Screen());
        Assert.Contains("pageIndis[1] [392", game.Screen());
        game.Do("tap 780 20", "wait 0.1").Tap("button btns[0]").Do("wait 0.1");
        Assert.Equal("MusicSelect", Engine.levelName);
    }

    [Fact]
    public void ToMusicSelectGoesToMusicSelect()
    {
        Game game = new Game("ToMusicSelect");
        game.Do("wait 0.1");
        Assert.Equal("MusicSelect", Engine.levelName);
    }

    [Fact]
    public void APopupBlocksTheCharactersAndBackClosesItStepByStepInsteadOfQuitting()
    {
        Game game = new Game("MusicSelect");
        // While the popup from btnsTop[1] is open, a tap on a character leaves mMode at 0.
        game.Do("wait 1").Tap("button btnsTop[1]").Tap("collider preChars[1]").Do("wait 0.5");
        Assert.Equal(0, Ms.mMode);
        // Opening a shop item makes mPopup 3. Each escape then closes one popup level, 3 to 2 and
        // then to 0, and none of them quits.
        game.Tap("toggle btnShops[1]").Do("wait 0.5").Tap("label \"Stand-in Hits\"").Do("wait 0.5");
        Assert.Equal(3, Ms.mPopup);
        game.Do("key escape", "wait 0.1");
        Assert.Equal(2, Ms.mPopup);
        game.Do("key escape");
        Assert.Equal(0, Ms.mPopup);
        Assert.False(Engine.quit);
    }

    [Fact]
    public void TheSpeedToggleWrapsFrom3xBackTo1x()
    {
        Game game = new Game();
        // A stored speed of 3 shows toggle index 3, and one tap wraps it to 1, stored as 1 and
        // shown as btnSpeedToggle[0].
        PlayerPrefs.SetFloat("speed", 3);
        game.Load("MusicSelect");
        game.Tap("button btnSpeedToggle[3]").Do("wait 0.1");
        Assert.Equal(1f, PlayerPrefs.GetFloat("speed", 0));
        Assert.Contains("button btnSpeedToggle[0]", game.Screen());
    }

    [Fact]
    public void BackFromASongReopensItsListAndAPreplayReopensItsPopup()
    {
        // These values stand for a return from song 101 played as a preplay on lane 4, mode 2, in
        // category 1. On load the list is asked for again, and popup 11 opens with 101 selected.
        Game game = new Game();
        PlayerPrefs.SetInt("play101", 1);
        Global.mMusicId = 101;
        Global.mLane = 4;
        Global.mMode = 2;
        Global.mCate = 1;
        Global.mPreplay = true;
        game.Load("MusicSelect");
        game.Do("wait 0.5");
        Assert.True(game.Printed("ReceiveList: 4 2"));
        Assert.Equal(11, Ms.mPopup);
        Assert.Equal(101, Ms.musicIdSelected);
        // Escape closes the popup and leaves the list open with category 1 still on.
        game.Do("key escape", "wait 0.5");
        Assert.Contains("toggle btnCates[1] on", game.Screen());
        Assert.Contains("button btnListOn", game.Screen());
    }

    [Fact]
    public void ShortOrOutwardSwipesKeepTheHelpPage()
    {
        Game game = new Game("Help");
        // The first drag goes right from 300 to 600, and the second moves only 100 pixels, so
        // neither of them turns the page.
        game.Do("down 0 300 240", "move 0 600 240", "up 0", "down 0 600 240", "move 0 500 240", "up 0", "wait 1");
        Assert.Contains("texture pages[0] [0 0 800 480]", game.Screen());
    }
}
