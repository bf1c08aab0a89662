/*
 * Checks that Global writes scores to its store and reads them back per mode id, and how mode
 * strings and mode ids come from lane and mode.
 */
using System.Collections.Generic;
using Xunit;

public class ScoreStoreTests
{
    [Fact]
    public void WriteScoreThenReadScoreGivesBackEachMode()
    {
        // The empty-store test relies on a new Game leaving no score file from an earlier test.
        new Game(null, false);
        int run = Global.CalcModeId(101, 1, 1), tap = Global.CalcModeId(101, 4, 3);
        Global.WriteScore(new Dictionary<int, Global.ScoreData> {
            { run, new Global.ScoreData { modeId = run, maxScore = 1234, rank = 2 } },
            { tap, new Global.ScoreData { modeId = tap, maxScore = 99, rank = 5 } },
        });
        Global.ReadScore(out Dictionary<int, Global.ScoreData> read);
        Assert.Equal(2, read.Count);
        Assert.Equal(1234, read[run].maxScore);
        Assert.Equal(2, read[run].rank);
        Assert.Equal(99, read[tap].maxScore);
        Assert.Equal(5, read[tap].rank);
    }

    [Fact]
    public void ReadScoreWithNoFileGivesAnEmptyStore()
    {
        new Game(null, false);
        Global.ReadScore(out Dictionary<int, Global.ScoreData> read);
        Assert.Empty(read);
    }

    [Fact]
    public void ModeStrAndModeIdForRunAndLanes()
    {
        // Lanes 1 and 5 give different strings for the same mode.
        Global.mLane = 1; Global.mMode = 3;
        Assert.Equal("REZ", Global.GetModeStr());
        Global.mLane = 5; Global.mMode = 3;
        Assert.Equal("BHD", Global.GetModeStr());
        Global.mMode = 2;
        Assert.Equal("BNM", Global.GetModeStr());
        // Music id sits in the low 16 bits, lane from bit 16 and mode from bit 24: 101 + 327680 +
        // 33554432 = 33882213.
        Assert.Equal(101 | (5 << 16) | (2 << 24), Global.CalcModeId(101, 5, 2));
    }
}
