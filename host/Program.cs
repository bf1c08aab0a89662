// The host: plays Unity's part. It builds the level named on its command line (Title by default) and
// runs frames on the commands typed into it, one a line, from standard input or from a file.
using System;
using System.Globalization;
using System.IO;
using UnityEngine;

public static class Program
{
    /// <summary>
    /// Arguments are read in order: "--level NAME" picks the level to build, and any other argument
    /// is taken as a script file whose lines are echoed; with several files, only the last one is
    /// read.
    /// </summary>
    public static int Main(string[] args)
    {
        string level = "Title";
        TextReader input = Console.In;
        bool echo = Console.IsInputRedirected;
        for (int i = 0; i < args.Length; i++)
        {
            // A "--level" given as the last argument has no value after it, so it falls to the
            // else branch and is opened as a file name.
            if (args[i] == "--level" && i + 1 < args.Length) level = args[++i];
            else { input = File.OpenText(args[i]); echo = true; }
        }
        Levels.Register();
        Engine.LoadLevel(level);
        // One frame runs before the first command is read, so a script's first command acts on a
        // level that has already run a frame.
        Engine.Step();
        string line;
        while (!Engine.quit && (line = input.ReadLine()) != null)
        {
            if (echo && line.Trim().Length > 0) Engine.Print("> " + line.Trim());
            try { if (!Run(line)) break; }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException) { Run("help"); }
        }
        return 0;
    }

    // Runs one command; false on quit.
    public static bool Run(string line)
    {
        // Only spaces separate words, and runs of spaces count as one: "tap  100   200" gives
        // three words.
        string[] w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0 || w[0].StartsWith("#")) return true;
        // The invariant culture makes "0.5" parse the same under every system locale.
        Func<int, float> num = i => float.Parse(w[i], CultureInfo.InvariantCulture);
        switch (w[0])
        {
            // A tap spans two frames, so the game sees the press and the release on separate
            // frames.
            case "tap":
                Input.TouchDown(0, num(1), num(2));
                Engine.Step();
                Input.TouchUp(0);
                Engine.Step();
                break;
            case "down":
                // The finger id is parsed as a float and truncated: "2.7" is finger 2.
                Input.TouchDown((int)num(1), num(2), num(3));
                Engine.Step();
                break;
            case "move":
                Input.TouchMove((int)num(1), num(2), num(3));
                Engine.Step();
                break;
            case "up":
                Input.TouchUp((int)num(1));
                Engine.Step();
                break;
            case "key":
                if (w.Length > 1 && w[1] == "escape") Input.KeyDown(KeyCode.Escape);
                Engine.Step();
                break;
            case "pause":
                Engine.Pause();
                Engine.Step();
                break;
            case "wait":
                // Seconds become frames at 60 per second, rounded: "wait 0.5" runs 30 steps, and
                // zero or a negative time runs none.
                for (int i = Mathf.RoundToInt(num(1) * 60); i > 0 && !Engine.quit; i--) Engine.Step();
                break;
            case "screen":
                Console.Write(Engine.ScreenText());
                break;
            case "quit":
                return false;
            default:
                Console.WriteLine("commands: tap X Y | down F X Y | move F X Y | up F | key escape | pause | wait S | screen | quit");
                break;
        }
        // This also returns false when a command made the game quit, which ends Main's loop.
        return !Engine.quit;
    }
}
