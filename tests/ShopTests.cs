/*
 * Drives the song list, song detail, album tab and the MusicLoading scene against the test server,
 * then checks coins, saved prefs, cached files and what the server holds. SongList logs in and
 * opens the song list; Post sends a form with the login parameters straight to the server so a
 * test can read its state; Cache builds a path under the music cache folder. Some tests start
 * their own server on a temporary folder with an edited catalog.json.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class ShopTests
{
    // Logs in (notices closed) and opens the Rhythm Run song list.
    static Game SongList()
    {
        return new Game("Title").Do("wait 0.2").Tap("button btnClose").Do("wait 0.1", "tap 725 142", "wait 0.5");
    }

    static string Post(string call, params string[] fields)
    {
        WWWForm form = new WWWForm();
        Global.GetLoginParam(form);
        // Fields are name and value pairs in order: Post("listmusic", "lane", "1", "mode", "1")
        // adds lane=1 and mode=1; an odd count throws at fields[i + 1].
        for (int i = 0; i < fields.Length; i += 2) form.AddField(fields[i], fields[i + 1]);
        return new WWW(Global.GetBaseUrl() + call, form).text;
    }

    static string Cache(string file) { return Path.Combine(Application.temporaryCachePath, "music", file); }

    [Fact]
    public void SongDetailKeepsSpeedPrelistensBuysAndPlays()
    {
        Game game = SongList().Tap("\"Coin Groove\"").Do("wait 0.1");
        Assert.Equal(11, Camera.main.GetComponent<MusicSelect>().mPopup);
        // The speed choice is saved as a float pref, and the wait lets the prelisten start.
        game.Tap("btnSpeed[2]").Do("wait 1");
        Assert.Equal(2f, PlayerPrefs.GetFloat("speed", 0));
        AudioSource pre = GameObject.Find("Prelisten").GetComponent<AudioSource>();
        Assert.True(pre.isPlaying);
        // Comparing lengths against listen.mp3 decoded from the data folder shows the prelisten
        // plays that file.
        Assert.Equal(AudioClip.FromMp3(File.ReadAllBytes(Path.Combine(Game.data, "music/102/listen.mp3"))).length, pre.clip.length);
        // Background music is turned down while the prelisten plays.
        Assert.True(GameObject.Find("Music").GetComponent<AudioSource>().volume < 0.5f);
        game.Tap("button btnBuy").Do("wait 0.1");
        // Buying takes 500 of the 1000 starting coins.
        Assert.Equal(500, Global.mCoin);
        Assert.Contains("\"9,999\" lblValue", game.Screen());
        // The count shown on screen and the server's cnt for lane 1, mode 1 are both 9999.
        Assert.Contains("\"cnt\":9999", Post("listmusic", "lane", "1", "mode", "1"));
        game.Tap("button btnPlay");
        Assert.Equal("MusicLoading", Engine.levelName);
        Assert.False(Global.mPreplay);
        Assert.Equal(102, Global.mMusicId);
    }

    [Fact]
    public void PreplayOfAPricedSongLoadsItAsAPreplay()
    {
        SongList().Tap("\"Gold Rush\"").Do("wait 0.1").Tap("button btnPreplay");
        Assert.Equal("MusicLoading", Engine.levelName);
        Assert.True(Global.mPreplay);
    }

    [Fact]
    public void BuyWithTooFewCoinsOpensTheCoinShop()
    {
        // With too few coins the coin shop opens as popup 1 and the balance stays at 1000.
        SongList().Tap("\"Gold Rush\"").Do("wait 0.1").Tap("button btnBuy");
        Assert.Equal(1, Camera.main.GetComponent<MusicSelect>().mPopup);
        Assert.Equal(1000, Global.mCoin);
    }

    [Fact]
    public void AlbumTabListsAlbumsAndItsSongsAndBuyOwnsThemAll()
    {
        Game game = SongList().Tap("button btnsTop[1]").Tap("toggle btnShops[1]").Do("wait 0.1");
        Assert.Contains("texture getalbumdata", game.Screen());
        game.Tap("\"Stand-in Hits\"").Do("wait 0.1");
        Assert.Contains("\"Coin Groove\"", game.Screen());
        Assert.Contains("\"Gold Rush\"", game.Screen());
        game.Tap("button btnBuy").Do("wait 0.1");
        // Buying the album leaves 200 coins.
        Assert.Equal(200, Global.mCoin);
        Assert.Contains("\"Purchased\"", game.Screen());
        game.Do("key escape", "wait 0.1", "key escape", "wait 0.1");
        // Split gives one more piece than there are matches, so this counts three btnDetails[2]
        // entries after backing out twice.
        Assert.Equal(3, game.Screen().Split("btnDetails[2]").Length - 1);
    }

    [Fact]
    public void ImagesTheServerLacksAreSkippedAndTheAlbumListScrollsByItsOwnLength()
    {
        // A fresh folder per run keeps this server's catalog and files apart from other tests.
        string dir = Path.Combine(Path.GetTempPath(), "rt-tests", System.Guid.NewGuid().ToString("N")), albums = "";
        foreach (int id in new[] { 109, 101 })
        {
            Directory.CreateDirectory(Path.Combine(dir, "music", "" + id));
            File.Copy(Path.Combine(Game.data, "music", "101", "RREZ.txt"), Path.Combine(dir, "music", "" + id, "RREZ.txt"));
        }
        // Only song 101 gets a jacket image; song 109 has none.
        File.Copy(Path.Combine(Game.data, "music", "101", "jacket.png"), Path.Combine(dir, "music", "101", "jacket.png"));
        Directory.CreateDirectory(Path.Combine(dir, "album"));
        File.Copy(Path.Combine(Game.data, "album", "11.png"), Path.Combine(dir, "album", "11.png"));
        // Ids 12 to 18 give seven albums; the last, titled Album 18, reuses album id 11, the only
        // album with an image.
        for (int id = 12; id < 19; id++) albums += "{\"albumid\": " + (id == 18 ? 11 : id) + ", \"title\": \"Album " + id + "\", \"musics\": [101]},";
        File.WriteAllText(Path.Combine(dir, "catalog.json"), "{\"songs\": [{\"musicid\": 109, \"title\": \"No Jacket\", \"lvl\": 1}, {\"musicid\": 101, \"title\": \"Jacket\", \"lvl\": 1}], \"albums\": [" + albums + "]}");
        Game game = new Game("Title", true, Game.StartServer(dir));
        game.Do("wait 0.2", "tap 725 142", "wait 0.5");
        // Only one song texture is fetched, for the song whose jacket exists.
        Assert.Equal(1, game.Screen().Split("texture getdata").Length - 1);
        game.Tap("button btnsTop[1]").Tap("toggle btnShops[1]").Do("wait 0.1");
        Assert.DoesNotContain("Album 18", game.Screen());
        // Dragging up 300 pixels scrolls the album list far enough to show Album 18 and fetch its
        // texture.
        game.Do("down 0 560 400", "move 0 560 300", "move 0 560 200", "move 0 560 100", "up 0", "wait 1");
        Assert.Contains("label \"Album 18\"", game.Screen());
        Assert.Contains("texture getalbumdata", game.Screen());
    }

    [Fact]
    public void LoadingCachesTheSongCountsThePlayChargesTheFeeAndStartsPlayTap()
    {
        Game game = new Game();
        // A cached song folder that is not requested should be deleted by the loading scene.
        Directory.CreateDirectory(Cache("999"));
        Global.mCoin = 1000;
        Global.mMusicId = 102;
        Global.mLane = 4;
        game.Load("MusicLoading");
        game.Do("wait 0.2");
        Assert.True(File.Exists(Cache("102/jacket.png")));
        Assert.True(File.Exists(Cache("102/music.mp3")));
        Assert.False(Directory.Exists(Cache("999")));
        // The play count pref for song 102 becomes 1.
        Assert.Equal(1, PlayerPrefs.GetInt("play102"));
        // Playing charges a 100-coin fee.
        Assert.Equal(900, Global.mCoin);
        Assert.Equal("PlayTap", Engine.levelName);
        Assert.True(game.Printed("Downloading 4BEZ.txt"));
    }

    [Fact]
    public void APreplayLoadsWithoutAFeeAndARunGoesToPlayRun()
    {
        Game game = new Game();
        Global.mCoin = 1000;
        Global.mMusicId = 103;
        Global.mPreplay = true;
        game.Load("MusicLoading");
        game.Do("wait 0.2");
        Assert.Equal("PlayRun", Engine.levelName);
        Assert.True(File.Exists(Cache("103/music.mp3")));
        // The server's login answer still shows 1000, so no fee was charged.
        Assert.Contains("\"coin\":1000", Post("login"));
    }

    [Fact]
    public void CanplayRefusedForTooFewCoinsOrAChartTheServerLacksGoesBackToMusicSelect()
    {
        string dir = Path.Combine(Path.GetTempPath(), "rt-tests", System.Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        // With startCoins set to 0 the server refuses the play for too few coins.
        File.WriteAllText(Path.Combine(dir, "catalog.json"), File.ReadAllText(Path.Combine(Game.data, "catalog.json")).Replace("\"startCoins\": 1000", "\"startCoins\": 0"));
        Game game = new Game(null, true, Game.StartServer(dir));
        Global.mMusicId = 102;
        game.Load("MusicLoading");
        game.Do("wait 0.2");
        Assert.Equal("MusicSelect", Engine.levelName);
        Assert.False(File.Exists(Cache("102/music.mp3")));

        // The second pass is a preplay, so no fee is due, but lane 5 asks for a chart the server
        // lacks.
        Global.mLane = 5;
        Global.mPreplay = true;
        game.Load("MusicLoading");
        game.Do("wait 0.2");
        Assert.Equal("MusicSelect", Engine.levelName);
    }
}
