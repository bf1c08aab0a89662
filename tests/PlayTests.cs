/*
 * Plays song 101 through MusicLoading into PlayTap (any lane but 1) or PlayRun (lane 1) and acts
 * at exact song times. To turns a song time into a count of 60-per-second frames, Board finds a
 * lane's collider, and Counts and Shown read the judged hits and the shown score. Hit counts are
 * in the order misses, goods, perfects, as the judging test bears out. Some tests use a server of
 * their own from Custom with short made-up charts, and the Result tests set Global directly.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class PlayTests
{
    static int port;
    Game game;

    // A server copy: 4BEZ has a lane-0 note every 1/16 s; 4BHD a '3' with a '7' to its right (1.0 s), one with a '7' to its left (2.0 s).
    static int Custom()
    {
        // The custom server is built once, and later tests in the same run reuse its port.
        if (port != 0) return port;
        string dir = Path.Combine(Path.GetTempPath(), "rt-tests", Guid.NewGuid().ToString("N")), song = Path.Combine(dir, "music", "101");
        Directory.CreateDirectory(song);
        File.Copy(Path.Combine(Game.data, "catalog.json"), Path.Combine(dir, "catalog.json"));
        foreach (string f in new[] { "jacket.png", "music.mp3" }) File.Copy(Path.Combine(Game.data, "music", "101", f), Path.Combine(song, f));
        // 120 lines at 1/16 s each make the chart 7.5 s long.
        File.WriteAllText(Path.Combine(song, "4BEZ.txt"), "#BPM:120;\n#TICKCOUNT:8;\n" + string.Join("\n", Enumerable.Repeat("1000000000000", 120)));
        string z = "0000000000000\n";
        File.WriteAllText(Path.Combine(song, "4BHD.txt"), "#BPM:120;\n#TICKCOUNT:2;\n" + z + z + z + "3007000000000\n" + z + z + z + "0000007003000\n" + z + z + z + z.Trim());
        return port = Game.StartServer(dir);
    }

    // As MusicSelect.PlayGame: song 101 on the lane and mode, MusicLoading, until the play level is built (its frame 0).
    void Play(int lane, int mode = 1, int serverPort = 0, bool preplay = false)
    {
        game = new Game(null, true, serverPort);
        Global.mMusicId = 101;
        Global.mLane = lane;
        Global.mMode = mode;
        Global.mPreplay = preplay;
        game.Load("MusicLoading");
        // Lane 1 plays in PlayRun and every other lane in PlayTap.
        Until(lane == 1 ? "PlayRun" : "PlayTap");
    }

    void Until(string level)
    {
        // At most 600 frames, 10 s at 60 frames a second, are run while waiting; the assert fails
        // if the level never comes. One more frame runs after it, so that the new level's first
        // frame has happened.
        for (int i = 0; i < 600 && Engine.levelName != level; i++) Frames(1);
        Assert.Equal(level, Engine.levelName);
        Frames(1);
    }

    /// <summary>
    /// n frames become a wait of n/60 s. The invariant culture keeps a dot in the number, whatever
    /// the machine's culture.
    /// </summary>
    void Frames(int n) { game.Do("wait " + (n / 60f).ToString(CultureInfo.InvariantCulture)); }

    // Runs frames until a touch on the next frame comes at song time t.
    Game To(float t)
    {
        // The formula puts song time 0 at Time.time 2. For example, at Time.time 2.5 (frame 150),
        // To(1.0f) runs 180 − 150 = 30 frames.
        Frames(Mathf.RoundToInt((t + 2) * 60) - Mathf.RoundToInt(Time.time * 60));
        return game;
    }

    string Board(int lane)
    {
        // The Board colliders are sorted by x, so lane 0 is the leftmost. The result is the "x y"
        // text after "collider Board at ", ready for a tap, down or move command.
        return game.Screen().Split('\n').Where(l => l.StartsWith("collider Board at ")).Select(l => l.Substring(18).Trim())
            .OrderBy(p => float.Parse(p.Split(' ')[0])).ElementAt(lane);
    }

    void Tap(float t, int lane) { To(t).Do("tap " + Board(lane)); }

    /// <summary>
    /// Cloned, so that later frames changing Global.hitCounts don't alter the array being compared.
    /// </summary>
    int[] Counts() { return (int[])Global.hitCounts.Clone(); }

    int Shown()
    {
        Score s = (Score)UnityEngine.Object.FindObjectOfType(typeof(Score));
        // Each renderer whose texture name has 13 characters gives the character at index 11. The
        // renderers are reversed before joining, and the leading "0" lets an empty result parse as
        // 0.
        return int.Parse("0" + string.Concat(s.rens.Reverse().Select(r => r.material.mainTexture.name).Where(n => n.Length == 13).Select(n => n[11])));
    }

    float MusicTime() { return GameObject.Find("Music").GetComponent<AudioSource>().time; }

    /// <summary>
    /// Notes are the grandchildren of Running: its children are groups whose children carry the
    /// Note components. Transforms without a Note are dropped.
    /// </summary>
    List<Note> Notes() { return GameObject.Find("Running").transform.Cast<Transform>().SelectMany(g => g.Cast<Transform>()).Select(n => n.GetComponent<Note>()).Where(n => n).ToList(); }

    [Fact]
    public void RhythmTapJudgesTapsHoldsAndMultiHitsThenEndsInResult()
    {
        Play(4);
        To(0);
        // The first note starts farther than z 3 and reaches the JudgeBar's z at song time 1.0,
        // where the lane-0 tap counts as perfect.
        Note first = Notes().OrderBy(n => n.timeNote).First();
        Assert.Equal(7, Notes().Count);
        float z = first.transform.position.z;
        To(1.0f);
        Assert.True(z > 3);
        Assert.Equal(GameObject.Find("JudgeBar").transform.position.z, first.transform.position.z, 3);
        game.Do("tap " + Board(0));
        Assert.Equal(new[] { 0, 0, 1 }, Counts());
        // The tap at 1.6 counts as a good, and the note left untapped is a miss by 2.2, which also
        // vibrates.
        Tap(1.6f, 1);
        Assert.Equal(new[] { 0, 1, 1 }, Counts());
        To(2.2f);
        Assert.Equal(new[] { 1, 1, 1 }, Counts());
        Assert.True(game.Printed("[vibrate]"));
        // The tap at 2.5 and the hold from 3.0 to 3.6 together add four perfects, taking the count
        // from 1 to 5.
        Tap(2.5f, 3);
        To(3.0f).Do("down 0 " + Board(0));
        To(3.6f).Do("up 0");
        Assert.Equal(new[] { 1, 1, 5 }, Counts());
        Tap(4.25f, 2);
        To(4.4f);
        // Between the two lane-2 taps the Text label reads "1". The four taps from 4.25 on add
        // four perfects.
        Assert.Contains("text Text \"1\"", game.Screen());
        game.Do("tap " + Board(2));
        Tap(5.0f, 3);
        Tap(5.5f, 1);
        Assert.Equal(new[] { 1, 1, 9 }, Counts());
        // The ten terms add up to 700, the same value Global.score holds once Result is loaded.
        Assert.Equal(100 + 60 + 100 + 100 + 20 + 20 + 50 + 50 + 100 + 100, Shown());
        Assert.Contains("text Combo \"8\"", game.Screen());
        Until("Result");
        Assert.Equal(700, Global.score);

        // Run again as a preplay, the song ends in Clear and then MusicSelect instead of Result,
        // and no line with the coin reply is printed.
        Play(4, 1, 0, true);
        Until("Clear");
        Until("MusicSelect");
        Assert.False(game.Printed("{\"result\":true,\"coin\""));
    }

    [Fact]
    public void PauseStopsTheSongResumeGoesOnAndListLeaves()
    {
        Play(4);
        To(0.5f);
        // btnPauses[2] pauses: a second later the music time and the Running z are unchanged.
        // After btnPauses[1] resumes, half a second later the music has moved on by 0.49 to 0.55
        // s.
        game.Tap("button btnPauses[2]").Do("wait 0.1");
        float paused = MusicTime(), z = GameObject.Find("Running").transform.position.z;
        Assert.Contains("texture texPauseBg", game.Screen());
        game.Do("wait 1");
        Assert.Equal(paused, MusicTime());
        Assert.Equal(z, GameObject.Find("Running").transform.position.z);
        game.Tap("button btnPauses[1]").Do("wait 0.5");
        Assert.InRange(MusicTime(), paused + 0.49f, paused + 0.55f);
        // Escape pressed while a finger is down pauses again, and the resume button is shown.
        game.Do("down 1 " + Board(0), "key escape", "up 1", "wait 0.5");
        Assert.Contains("button btnPauses[1]", game.Screen());
        paused = MusicTime();
        // The "pause" command also pauses the game after a resume, so the music time moves by at
        // most 0.05 s over the half second.
        game.Tap("button btnPauses[1]").Do("down 1 " + Board(0), "up 1", "pause", "wait 0.5");
        Assert.Contains("button btnPauses[0]", game.Screen());
        Assert.InRange(MusicTime(), paused, paused + 0.05f);
        // btnPauses[0] leaves for MusicSelect with playScene off.
        game.Tap("button btnPauses[0]");
        Until("MusicSelect");
        Assert.False(MusicLoading.playScene);

        Play(1);
        // The same escape pause stops the music in the run level too.
        To(0.5f).Do("down 1 400 240", "key escape", "up 1");
        paused = MusicTime();
        game.Do("wait 0.5");
        Assert.Equal(paused, MusicTime());
        Assert.Contains("button btnPauses[1]", game.Screen());
        game.Tap("button btnPauses[1]").Do("down 1 400 240");
    }

    [Fact]
    public void RhythmRunTapsHoldsAndSwipesMoveTheLevelAndTheCharacter()
    {
        Play(1);
        // Taps at 1.0 and 1.5 play attack_normal, and the hold from 2.0 to past 2.6 plays
        // attack_quick. Together they make five perfects.
        To(1.0f).Do("tap 400 240");
        Animation chara = GameObject.Find("chars[0](Clone)").transform.animation;
        Assert.True(chara.IsPlaying("attack_normal"));
        To(1.5f).Do("tap 400 240");
        To(2.0f).Do("down 0 400 240");
        To(2.6f);
        Assert.True(chara.IsPlaying("attack_quick"));
        game.Do("up 0");
        Assert.Equal(new[] { 0, 0, 5 }, Counts());
        Transform level = GameObject.Find("RunningRun").transform;
        float y = level.position.y;
        // A swipe towards larger y plays line_down and moves RunningRun by +7 in y by 3.8. The
        // swipe the other way at 4.0 plays line_up and brings it back by 4.4.
        To(3.25f).Do("down 0 400 240", "move 0 400 390", "up 0");
        Assert.True(chara.IsPlaying("line_down"));
        To(3.8f);
        Assert.Equal(y + 7, level.position.y, 3);
        To(4.0f).Do("down 0 400 240", "move 0 400 90", "up 0");
        Assert.True(chara.IsPlaying("line_up"));
        To(4.4f);
        Assert.Equal(y, level.position.y, 3);
        // The three taps after the swipes bring the perfects to 10.
        foreach (float t in new[] { 4.5f, 5.0f, 5.5f }) To(t).Do("tap 400 240");
        Assert.Equal(new[] { 0, 0, 10 }, Counts());
        Until("Result");
    }

    [Fact]
    public void ResultShowsRankScoresAndCountsPostsEndplayThenRetryAndList()
    {
        game = new Game();
        Global.mMusicId = 101;
        Global.mLane = 4;
        // Counts of 1 miss, 2 goods and 7 perfects give rank 5 and 90%, that is 9 of the 10 notes
        // not missed. The best score and this score go into tmScores.
        Global.hitCounts = new[] { 1, 2, 7 };
        Global.score = 98765;
        Global.bestScore = 2000;
        game.Load("Result");
        game.Do("wait 1");
        Assert.Equal("texRanks[5]", GameObject.Find("renRank").transform.renderer.material.mainTexture.name);
        string screen = game.Screen();
        foreach (string s in new[] { "tmScores[0] \"2000\"", "tmScores[1] \"98765\"", "tmNotes[0] \"7\"", "tmNotes[1] \"2\"", "tmNotes[2] \"1\"", "tmNotes[3] \"90%\"" })
            Assert.Contains("text " + s, screen);
        // The server is asked directly, with the same udid, lane 4 and mode 1. Its reply shows
        // that Result posted score 98765 with rank 5 for song 101.
        string list = new HttpClient().PostAsync(Environment.GetEnvironmentVariable("RT_SERVER") + "/listmusic", new FormUrlEncodedContent(new Dictionary<string, string> {
            { "ukey", Global.GetUdid() }, { "lane", "4" }, { "mode", "1" } })).Result.Content.ReadAsStringAsync().Result;
        Assert.Contains("\"musicid\":101,\"title\":\"Free Step\"", list);
        Assert.Contains("\"score\":98765,\"rank\":5", list);
        // Retry plays song 101 on lane 4 again. With no taps, all seven notes are missed.
        game.Tap("button btnRetry");
        Until("PlayTap");
        Until("Result");
        Assert.Equal(new[] { 7, 0, 0 }, Counts());
        game.Do("wait 0.1").Tap("button btnList");
        Until("MusicSelect");
        Assert.False(MusicLoading.playScene);
    }

    [Fact]
    public void HpZeroAfterTwentyMissesLoadsFailure()
    {
        // With a lane-0 note every 1/16 s and no taps, Failure comes after exactly 20 misses.
        Play(4, 1, Custom());
        Until("Failure");
        Assert.Equal(20, Global.hitCounts[0]);
    }

    [Fact]
    public void ResultRankFollowsTheHitCounts()
    {
        game = new Game();
        // Each row is misses, goods, perfects, then the expected rank, and pairs of rows sit on
        // both sides of a limit. For example, 2 misses with 5 goods give rank 2 but with 6 goods
        // rank 3; 10 misses give rank 5 and 11 give rank 6; all zeros give rank 6.
        int[][] cases = { new[] { 0, 0, 10, 0 }, new[] { 0, 1, 9, 1 }, new[] { 2, 5, 93, 2 }, new[] { 2, 6, 92, 3 }, new[] { 5, 10, 85, 3 },
            new[] { 5, 11, 84, 4 }, new[] { 7, 19, 74, 4 }, new[] { 7, 20, 73, 5 }, new[] { 10, 0, 90, 5 }, new[] { 11, 0, 89, 6 }, new[] { 0, 0, 0, 6 } };
        foreach (int[] c in cases)
        {
            Global.hitCounts = c.Take(3).ToArray();
            game.Load("Result");
            Assert.Equal("texRanks[" + c[3] + "]", GameObject.Find("renRank").transform.renderer.material.mainTexture.name);
        }
    }

    [Fact]
    public void FeverComesAfterFiveComboGaugesAndAMissEndsIt()
    {
        Play(4, 1, Custom());
        // Twenty-one perfect taps show 2200. By the 100th tap fever is on and the score shows
        // 30000, and the 101st tap adds 1000.
        for (int i = 1; i <= 21; i++) Tap(i / 16f, 0);
        Assert.Equal(2000 + 200, Shown());
        for (int i = 22; i <= 100; i++) Tap(i / 16f, 0);
        Assert.True(Global.isFever);
        Assert.Equal(30000, Shown());
        Tap(101 / 16f, 0);
        Assert.Equal(31000, Shown());
        // The note at 102/16 s is left untapped; 0.16 s later it is a miss, which ends the fever.
        To(102 / 16f + 0.16f);
        Assert.False(Global.isFever);
        Assert.Equal(1, Global.hitCounts[0]);
    }

    [Fact]
    public void TapsAreJudgedPerfectUnderEightyMsGoodUnderOneFiftyElseMissed()
    {
        Play(4);
        // Offsets of +4/60 ≈ 67 ms count as perfect, +5/60 ≈ 83 ms and −8/60 ≈ 133 ms as goods,
        // and −10/60 ≈ 167 ms doesn't count at all. That last note becomes a miss once its time
        // has passed, by 2.7.
        Tap(1.0f + 4 / 60f, 0);
        Tap(1.5f + 5 / 60f, 1);
        Tap(2.0f - 8 / 60f, 2);
        Tap(2.5f - 10 / 60f, 3);
        Assert.Equal(new[] { 0, 2, 1 }, Counts());
        To(2.7f);
        Assert.Equal(new[] { 1, 2, 1 }, Counts());
    }

    [Fact]
    public void ASlideNoteTakesItsDirectionFromTheSevenBesideIt()
    {
        // Mode 3 with the 4BHD chart gives swipeDirection 1 to the earlier note and −1 to the
        // later one. Swipes from lane 0 to lane 1 at 1.0 and from lane 3 to lane 2 at 2.0 are both
        // perfects.
        Play(4, 3, Custom());
        To(0);
        Assert.Equal(new[] { 1, -1 }, Notes().OrderBy(n => n.timeNote).Select(n => n.swipeDirection));
        To(1.0f).Do("down 0 " + Board(0), "move 0 " + Board(1), "up 0");
        To(2.0f).Do("down 0 " + Board(3), "move 0 " + Board(2), "up 0");
        Assert.Equal(new[] { 0, 0, 2 }, Counts());
    }

    [Fact]
    public void ARunSwipeTheWrongWayMissesAndARunWithoutHitsEndsWithMisses()
    {
        Play(1);
        // At 4.0, where the run test swipes towards smaller y, a swipe towards larger y gives no
        // perfect. The run then ends with all 8 notes missed.
        To(4.0f).Do("down 0 400 240", "move 0 400 390");
        Assert.Equal(0, Global.hitCounts[2]);
        game.Do("up 0");
        Until("Result");
        Assert.Equal(new[] { 8, 0, 0 }, Counts());
    }
}
