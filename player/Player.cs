// The start: does the Unity player's part and no more. It points the stand-in at src/Assets, places StartScene
// in "Start" and MainScene in "Main", runs frames in real time at Application.targetFrameRate, and reads typed
// commands in place of the touch screen: click <path>, type <path> <text>, wait <seconds>, quit.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Player
{
    /// <summary>
    /// Each loaded scene gets a new object named after it, carrying StartScene for "Start" or
    /// MainScene for "Main"; other names get no component.
    /// </summary>
    public static void Boot(string assetsPath, string persistentDataPath)
    {
        Engine.Setup(assetsPath, persistentDataPath);
        SceneManager.sceneLoaded += (scene, mode) =>
        {
            var go = new GameObject(scene.name);
            if (scene.name == "Start") go.AddComponent<StartScene>();
            if (scene.name == "Main") go.AddComponent<MainScene>();
        };
        SceneManager.LoadScene("Start");
    }

    static int Main(string[] args)
    {
        Console.OutputEncoding = Encoding.UTF8;
        // Defaults: src/Assets under the working directory, and a doyoulove folder under local
        // application data.
        string assets = Path.GetFullPath(args.Length > 0 ? args[0] : "src/Assets");
        string data = args.Length > 1 ? args[1] : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "doyoulove");
        Boot(assets, data);

        var commands = new BlockingCollection<string>();
        // Input is read on its own thread so frames keep running between commands; as a background
        // thread it does not keep the process alive while ReadLine waits.
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) commands.Add(line);
            // Closing the queue at end of input makes IsCompleted true once it is drained, which
            // ends the main loop.
            commands.CompleteAdding();
        }) { IsBackground = true }.Start();

        var clock = Stopwatch.StartNew();
        double last = 0;
        // Sleeps until one interval after the last frame, then passes the real elapsed time.
        // Example: at a target of 30 the interval is about 0.0333 s, so with 0.01 s passed it
        // sleeps about 0.0233 s; a target of zero or less means 60.
        Action frame = () =>
        {
            double interval = 1.0 / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60);
            double wait = last + interval - clock.Elapsed.TotalSeconds;
            if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
            double now = clock.Elapsed.TotalSeconds;
            Engine.Frame((float)(now - last));
            last = now;
        };

        // An idle pass runs one frame; each command is followed by one frame and a printout of the
        // screen.
        while (!Engine.quitRequested && !commands.IsCompleted)
        {
            string command;
            if (!commands.TryTake(out command)) { frame(); continue; }
            // Three parts at most, so "type A/Text hi there" keeps the text "hi there" whole.
            string[] parts = command.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) continue;
            switch (parts[0])
            {
                case "click" when parts.Length > 1: Console.WriteLine(Click(parts[1]) ? "clicked " + parts[1] : "no visible button " + parts[1]); break;
                case "type" when parts.Length > 1: Console.WriteLine(Type(parts[1], parts.Length > 2 ? parts[2] : string.Empty) ? "typed into " + parts[1] : "no visible text " + parts[1]); break;
                // A number that does not parse falls through to the help line.
                case "wait" when parts.Length > 1 && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double seconds): for (double end = clock.Elapsed.TotalSeconds + seconds; clock.Elapsed.TotalSeconds < end;) frame(); break;
                case "quit": Engine.quitRequested = true; break;
                default: Console.WriteLine("commands: click <path>, type <path> <text>, wait <seconds>, quit"); break;
            }
            frame();
            Console.Write(Screen());
        }
        Engine.Quit();
        return 0;
    }

    /// <summary>
    /// Hidden means inactive in the hierarchy or at zero world scale on x or y.
    /// </summary>
    static bool Visible(Transform t)
    {
        return t.gameObject.activeInHierarchy && t.lossyScale.x != 0 && t.lossyScale.y != 0;
    }

    static string PathOf(Transform t) { return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name; }

    /// <summary>
    /// Matches a whole path or an ending after a slash, so "TxtStart" finds
    /// LogoPanel(Clone)/TxtStart but not XTxtStart; among several visible matches the last one
    /// found wins.
    /// </summary>
    static T Find<T>(string path) where T : Component
    {
        T found = null;
        foreach (T c in UnityEngine.Object.FindObjectsOfType(typeof(T)))
        {
            string p = PathOf(c.transform);
            if ((p == path || p.EndsWith("/" + path)) && Visible(c.transform)) found = c;
        }
        return found;
    }

    /// <summary>Clicks the visible button whose path ends so.</summary>
    public static bool Click(string path)
    {
        var button = Find<Button>(path);
        if (button == null || !button.interactable) return false;
        button.onClick.Invoke();
        return true;
    }

    /// <summary>Sets the visible Text whose path ends so, as typing into its field does.</summary>
    public static bool Type(string path, string text)
    {
        var t = Find<Text>(path);
        if (t == null) return false;
        t.text = text;
        return true;
    }

    /// <summary>Each visible object with a Text, Image or Button: its path and text/sprite.</summary>
    public static string Screen()
    {
        var sb = new StringBuilder("--- screen ---\n");
        foreach (Transform t in UnityEngine.Object.FindObjectsOfType(typeof(Transform)))
            if (t.parent == null) Describe(t, sb);
        return sb.ToString();
    }

    static void Describe(Transform t, StringBuilder sb)
    {
        // Returning here skips the children too, so nothing under a hidden object is listed.
        if (!Visible(t)) return;
        var text = t.GetComponent<Text>();
        var image = t.GetComponent<Image>();
        var button = t.GetComponent<Button>();
        if (text != null || image != null || button != null)
        {
            sb.Append(PathOf(t));
            if (button != null) sb.Append(" [button]");
            // The fill, with two decimals, appears only below 1, as in "[image fill 0.50]".
            if (image != null) sb.Append(" [image" + (image.overrideSprite != null ? " " + image.overrideSprite.name : string.Empty)
                + (image.fillAmount < 1 ? string.Format(" fill {0:F2}", image.fillAmount) : string.Empty) + "]");
            if (text != null) sb.Append(" \"" + text.text + "\"");
            sb.Append('\n');
        }
        for (int i = 0; i < t.childCount; i++) Describe(t.GetChild(i), sb);
    }
}
