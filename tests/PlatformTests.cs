/*
 * Checks the platform helpers as they behave off Android: sharing through printed text and
 * OpenURL, screenshots written as PNG files, the saved soft id, file paths, force-kill, vendor id,
 * RAM, and sprite caching in ResManager. Fresh ends any running engine and sets it up on a new
 * data folder, which it keeps in the static data field. Files written in one test therefore don't
 * reach another.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using PlatformHelper;
using UnityEngine;
using Xunit;

public class PlatformTests
{
    static string data;

    static void Fresh(string assets = null)
    {
        Engine.Quit();
        data = GameRun.NewDataDir();
        Engine.Setup(assets ?? GameRun.Assets, data);
    }

    /// <summary>
    /// Reads the PNG layout directly. Width and height are the big-endian words at bytes 16 and 20.
    /// The first IDAT length sits at byte 33 and its data starts at byte 41: 8 signature bytes, a
    /// 25-byte IHDR, then 8 bytes of length and type. The inflated data must hold, for each row,
    /// one filter byte plus three bytes per pixel. A 300 by 200 shot gives 200 * 901 = 180200
    /// bytes, which fits only a single 8-bit RGB IDAT chunk.
    /// </summary>
    static void AssertPng(string file, int width, int height)
    {
        byte[] png = File.ReadAllBytes(file);
        Assert.Equal(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, png[..8]);
        Assert.Equal(width, png[16] << 24 | png[17] << 16 | png[18] << 8 | png[19]);
        Assert.Equal(height, png[20] << 24 | png[21] << 16 | png[22] << 8 | png[23]);
        int idat = png[33] << 24 | png[34] << 16 | png[35] << 8 | png[36];
        var raw = new MemoryStream();
        using (var z = new ZLibStream(new MemoryStream(png, 41, idat), CompressionMode.Decompress)) z.CopyTo(raw);
        Assert.Equal(height * (1 + width * 3), raw.Length);
        Assert.Equal("IEND", System.Text.Encoding.ASCII.GetString(png, png.Length - 8, 4));
    }

    [Fact]
    public void ShareUtilPrintsOpensAndShootsPngs()
    {
        Fresh();
        Assert.Contains("ShareText:hello", GameRun.Printed(() => ShareUtil.Instance.ShareText("t", "hello")));
        string file = Path.Combine(data, "a.png");
        File.WriteAllText(file, "x");
        Assert.Contains("OpenURL: " + file, GameRun.Printed(() => ShareUtil.Instance.ShareTexture(file, "t")));
        string missing = GameRun.Printed(() => ShareUtil.Instance.ShareTexture(file + ".none", "t"));
        Assert.Contains("ShareTexture not exits", missing);
        Assert.DoesNotContain("OpenURL", missing);

        string shot = Path.Combine(data, "pw_share_image.png");
        string printed = GameRun.Printed(() =>
        {
            // Two calls before any frame runs. The printed text must contain both the working
            // message and the OpenURL of the one shot file.
            ShareUtil.Instance.ShareShot("t");
            ShareUtil.Instance.ShareShot("t");
            GameRun.Frames(0.3f);
        });
        Assert.Contains("ShareUtil is working!", printed);
        Assert.Contains("OpenURL: " + shot, printed);
        // Without a size the shot matches the screen size. A size of 300 by 200 is kept as given.
        AssertPng(shot, Screen.width, Screen.height);
        GameRun.Printed(() => { ShareUtil.Instance.ShareShot("t", 300, 200); GameRun.Frames(0.3f); });
        AssertPng(shot, 300, 200);

        var cam = new GameObject("cam").AddComponent<Camera>();
        // With a camera, 1000 by 558 comes out as 900 by 502, which fits scaling by 0.9 and
        // truncating (502.2 becomes 502). The camera's targetTexture is cleared afterwards.
        GameRun.Printed(() => { ShareUtil.Instance.ShareShot("t", 1000, 558, cam); GameRun.Frames(0.3f); });
        AssertPng(shot, 900, 502);
        Assert.Null(cam.targetTexture);
    }

    [Fact]
    public void PlatformHelpersWorkOffAndroid()
    {
        Fresh();
        var softIdType = typeof(SoftID);
        string id = SoftID.id;
        Assert.Equal(id, SoftID.id);
        Assert.Equal(data + "/Documents/", FileUtils.WritablePath);
        Assert.Equal(id, File.ReadAllText(Path.Combine(FileUtils.WritablePath, "soft-id-v2.data")).Trim());
        // Reflection resets hasInit and s_softID, so the next read must get the id back from
        // soft-id-v2.data, which proves the id was saved.
        softIdType.GetField("hasInit", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        softIdType.GetField("s_softID", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, string.Empty);
        Assert.Equal(id, SoftID.id);

        Assert.Equal(Application.streamingAssetsPath, FileUtils.GetAssetRoot());
        Assert.Equal(Application.streamingAssetsPath, PathUtils.DownloadPath);
        Assert.Contains("OpenURL: http://example.com/", GameRun.Printed(() => DevicesOperator.OpenUrl("http://example.com/")));
        // ForceKill asks to quit only once the prefs key is 1. Both an unset key and 0 leave
        // quitRequested false.
        DevicesOperator.ForceKill();
        Assert.False(Engine.quitRequested);
        PlayerPrefs.SetInt(DevicesOperator.KForceKillPrefsKey, 0);
        DevicesOperator.ForceKill();
        Assert.False(Engine.quitRequested);
        PlayerPrefs.SetInt(DevicesOperator.KForceKillPrefsKey, 1);
        DevicesOperator.ForceKill();
        Assert.True(Engine.quitRequested);
        DevicesOperator.ShowPhotoChooseDialog(100, 100, 0, 80, false);
        Assert.Equal(FileUtils.WritablePath + "photo", DevicesOperator.photoPath);

        Assert.NotEmpty(PlatformInterface.GetVendorID());
        Assert.Equal(PlatformInterface.GetVendorID(), PlatformInterface.GetVendorID());
        bool exited = false;
        // HideSplash, RestartApp and ExitApp each print the Android-only notice, so it appears
        // three times. ExitApp still returns true.
        string log = GameRun.Printed(() => { PlatformInterface.HideSplash(); PlatformInterface.RestartApp(1); exited = PlatformInterface.ExitApp(); });
        Assert.Equal(3, log.Split("only supported on Android").Length - 1);
        Assert.True(exited);
        DevicesInfo.Initialize();
        Assert.Equal(501, DevicesInfo.GetAvavibleRAM());
    }

    [Fact]
    public void ResManagerCachesSpritesAndMisses()
    {
        string assets = GameRun.NewDataDir();
        Directory.CreateDirectory(Path.Combine(assets, "Resources/Atlas"));
        Fresh(assets);
        // The miss comes before the sprite file exists.
        Assert.Null(ResManager.Instance.GetSprite("Atlas/late"));
        File.Copy(Path.Combine(GameRun.Assets, "Resources/Atlas/theme2.png"), Path.Combine(assets, "Resources/Atlas/late.png"));
        Assert.NotNull(Resources.Load<Sprite>("Atlas/late"));
        // The copied sprite now loads through Resources, yet GetSprite still returns null, so a
        // miss is cached as well.
        Assert.Null(ResManager.Instance.GetSprite("Atlas/late"));

        Fresh();
        var sprite = ResManager.Instance.GetSprite("Atlas/theme2");
        Assert.Equal("theme2", sprite.name);
        // On the real assets the second call returns the same sprite object.
        Assert.Same(sprite, ResManager.Instance.GetSprite("Atlas/theme2"));
    }
}
