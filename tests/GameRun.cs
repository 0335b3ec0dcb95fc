using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Boots the game the way the player does and runs its frames.</summary>
static class GameRun
{
    public static readonly string Assets = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../src/Assets"));

    public static string NewDataDir()
    {
        // A new temp folder per boot keeps earlier tests' saved prefs out.
        return Path.Combine(Path.GetTempPath(), "doyoulove-test-" + Guid.NewGuid().ToString("N"));
    }

    /// <summary>Quits what ran before, then starts the game on the given (or a new) data folder.</summary>
    public static string Boot(string dataDir = null)
    {
        // Quits first so no object of the previous run is left behind.
        Engine.Quit();
        dataDir = dataDir ?? NewDataDir();
        Player.Boot(Assets, dataDir);
        // Half a second of frames lets the Start scene load Main.
        Frames(0.5f);
        return dataDir;
    }

    public static void Frames(float seconds, float dt = 0.05f)
    {
        // Rounded, not truncated: 1.45 / 0.05 may come out just under 29, and must give 29 frames.
        for (int i = 0, n = (int)Math.Round(seconds / dt); i < n; i++) Engine.Frame(dt);
    }

    /// <summary>Runs frames in real time until the condition holds or the seconds have passed.</summary>
    public static bool RealTimeUntil(Func<bool> condition, float seconds)
    {
        // The condition is checked once more after the last frame.
        for (float t = 0; t < seconds; t += 0.05f)
        {
            if (condition()) return true;
            System.Threading.Thread.Sleep(50);
            Engine.Frame(0.05f);
        }
        return condition();
    }

    /// <summary>The server stand-in's log lines (test.sh starts it) that hold the given text.</summary>
    public static string[] ServerLog(string contains)
    {
        string log = Path.Combine(Assets, "../../server.log");
        // ReadWrite sharing lets the file open while the server still writes to it.
        using (var r = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            return Array.FindAll(r.ReadToEnd().Split('\n'), l => l.Contains(contains));
    }

    /// <summary>What the action prints to stdout and stderr.</summary>
    public static string Printed(Action action)
    {
        var output = new StringWriter();
        TextWriter stdout = Console.Out, stderr = Console.Error;
        Console.SetOut(output);
        Console.SetError(output);
        try { action(); }
        finally { Console.SetOut(stdout); Console.SetError(stderr); }
        return output.ToString();
    }

    /// <summary>Runs the action as on a device whose locale writes decimals with a comma and groups with a dot.</summary>
    public static void CommaDecimals(Action action)
    {
        var before = System.Globalization.CultureInfo.CurrentCulture;
        // A clone of the invariant culture, so only the two separators differ.
        var comma = (System.Globalization.CultureInfo)System.Globalization.CultureInfo.InvariantCulture.Clone();
        comma.NumberFormat.NumberDecimalSeparator = ",";
        comma.NumberFormat.NumberGroupSeparator = ".";
        System.Globalization.CultureInfo.CurrentCulture = comma;
        try { action(); }
        finally { System.Globalization.CultureInfo.CurrentCulture = before; }
    }

    public static bool Playing(string clip)
    {
        foreach (AudioSource a in UnityEngine.Object.FindObjectsOfType(typeof(AudioSource)))
            if (a.isPlaying && a.clip.name == clip) return true;
        return false;
    }

    /// <summary>(Logo ->) Setting, fills the four fields and presses the button.</summary>
    public static void FillAndGo(string question = "Q", string yes = "Yes", string no = "No", string confession = "C")
    {
        // Not asserted, so it also works when the Setting panel is already open.
        Player.Click("TxtStart");
        Player.Type("ImgTxt1/Text", question);
        Player.Type("ImgTxt2/Text", yes);
        Player.Type("ImgTxt3/Text", no);
        Player.Type("ImgTxt4/Text", confession);
        Click("Btn/Label");
    }

    public static void Click(string path)
    {
        Assert.True(Player.Click(path), "no visible button " + path);
        // One frame so the click's effects apply before the caller looks.
        Engine.Frame(0.05f);
    }
}
