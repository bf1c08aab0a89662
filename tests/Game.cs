// Drives the host's levels as a player would: the server stand-in runs in the test process on a free port,
// each test gets its own data and cache folders, and the game's printed lines are kept.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Tests share process-wide state (environment variables, Engine, Global's statics, the server
/// port), so the assembly turns off parallel runs.
/// </summary>
public class Game
{
    static int port;
    public static readonly string data = Path.Combine(AppContext.BaseDirectory, "data");
    public readonly List<string> lines = new List<string>();

    // A server stand-in of its own on a free port; the shared one by default.
    public static int StartServer(string dataDir)
    {
        // Binding port 0 makes the system pick a free port. The listener is stopped at once so
        // GameServer can bind that port.
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int p = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        GameServer.Start(p, dataDir);
        return p;
    }

    /// <summary>
    /// Each Game resets the statics left by the test before it and points the game at fresh data
    /// and cache folders.
    /// </summary>
    public Game(string level = null, bool withServer = true, int serverPort = 0)
    {
        // The shared server starts with the first Game that wants one and serves every later test.
        if (withServer && port == 0) port = StartServer(data);
        if (serverPort == 0) serverPort = port;
        string dir = Path.Combine(Path.GetTempPath(), "rt-tests", Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("RT_SERVER", withServer ? "http://127.0.0.1:" + serverPort : "http://127.0.0.1:1");
        Environment.SetEnvironmentVariable("RT_DATA_PATH", Path.Combine(dir, "data"));
        Environment.SetEnvironmentVariable("RT_CACHE_PATH", Path.Combine(dir, "cache"));
        // A new UDID per test, so each test appears as a new device.
        Environment.SetEnvironmentVariable("RT_UDID", "device-" + Guid.NewGuid().ToString("N"));
        Engine.output = s => lines.Add(s);
        // The fields are private statics. Without clearing them, a test would reuse the ids read
        // by an earlier test.
        foreach (string cached in new[] { "mUdid", "mBid" }) // Global keeps the ids it read first
            typeof(Global).GetField(cached, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        Global.mLogin = Global.mPreplay = false;
        Global.mMusicId = Global.mCate = 0;
        Global.mLane = Global.mMode = 1;
        Global.mCoin = 0;
        Global.mVibrate = true;
        Global.mSpeedRate = 1;
        Global.mUserId = 0;
        MusicLoading.playScene = true;
        Levels.Register();
        if (level != null) Load(level);
    }

    public void Load(string level)
    {
        Engine.LoadLevel(level);
        Engine.Step();
    }

    public Game Do(params string[] commands)
    {
        foreach (string c in commands) Program.Run(c);
        // Fails the test if the engine recorded an exception while these commands ran.
        Assert.Null(Engine.lastException);
        return this;
    }

    public string Screen() { return Engine.ScreenText(); }

    // The centre of the first screen item whose line contains the text.
    public string At(string what)
    {
        string line = Screen().Split('\n').FirstOrDefault(l => l.Contains(what));
        Assert.True(line != null, what + " not on the screen:\n" + Screen());
        // A box "[x y w h]" gives its centre, e.g. "[10 20 100 40]" gives "60 40". Otherwise the
        // line's " at X Y" point is used.
        Match m = Regex.Match(line, @"\[(-?[\d.]+) (-?[\d.]+) ([\d.]+) ([\d.]+)\]");
        if (m.Success)
            return (float.Parse(m.Groups[1].Value) + float.Parse(m.Groups[3].Value) / 2) + " " + (float.Parse(m.Groups[2].Value) + float.Parse(m.Groups[4].Value) / 2);
        m = Regex.Match(line, @" at (-?\d+) (-?\d+)");
        return m.Groups[1].Value + " " + m.Groups[2].Value;
    }

    public Game Tap(string what) { return Do("tap " + At(what)); }

    /// <summary>
    /// True if any line the game printed since this Game was made contains the text.
    /// </summary>
    public bool Printed(string text) { return lines.Any(l => l.Contains(text)); }
}
