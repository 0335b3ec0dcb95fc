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
        return Path.Combine(Path.GetTempPath(), "doyoulove-test-" + Guid.NewGuid().ToString("N"));
    }

    /// <summary>Quits what ran before, then starts the game on the given (or a new) data folder.</summary>
    public static string Boot(string dataDir = null)
    {
        Engine.Quit();
        dataDir = dataDir ?? NewDataDir();
        Player.Boot(Assets, dataDir);
        Frames(0.5f);
        return dataDir;
    }

    public static void Frames(float seconds, float dt = 0.05f)
    {
        for (int i = 0, n = (int)Math.Round(seconds / dt); i < n; i++) Engine.Frame(dt);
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
        Engine.Frame(0.05f);
    }
}
