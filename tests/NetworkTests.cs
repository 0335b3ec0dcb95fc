/*
 * Exercises the game's network traffic end to end: device info reports, the ad banner, ad records,
 * share links and plain GET requests, all checked through lines in the server log file and through
 * printed output. Each test boots the game through GameRun, acts by clicking or by direct calls,
 * then polls the log with RealTimeUntil, which sleeps between frames so that replies have
 * wall-clock time to arrive. Log counts are taken before an action and compared afterwards, so
 * lines left in the shared log by earlier tests or runs don't change the result.
 */
using System;
using System.IO;
using CPAD;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class NetworkTests
{
    /// <summary>
    /// Makes a new data folder whose PlayerPrefs.txt already holds loginCount, written as the key,
    /// a tab and the value, so the game boots as if it had already logged in that many times.
    /// </summary>
    static string WithLoginCount(int count)
    {
        string data = GameRun.NewDataDir();
        Directory.CreateDirectory(data);
        File.WriteAllText(Path.Combine(data, "PlayerPrefs.txt"), "loginCount\t" + count + "\n");
        return data;
    }

    /// <summary>
    /// Counts set_sys_info log lines that carry exactly this count. The space after the number
    /// keeps count 12 from also matching a line with 123.
    /// </summary>
    static int SysInfoRequests(int count)
    {
        return Array.FindAll(GameRun.ServerLog("type=set_sys_info"), l => l.Contains("&count=" + count + " ")).Length;
    }

    [Fact]
    public void DeviceInfoIsSentUntilTheServerTakesTheCount()
    {
        // A random count in the millions keeps this run's requests apart from lines that earlier
        // runs left in the same log.
        int high = 1000000 + new System.Random().Next(1000000);
        GameRun.Boot(WithLoginCount(high));
        // Booting raises the stored count by one before it sends, so the first request carries
        // high + 1 and must appear exactly once within three seconds.
        Assert.True(GameRun.RealTimeUntil(() => SysInfoRequests(high + 1) == 1, 3));
        var line = GameRun.ServerLog("&count=" + (high + 1) + " ")[0];
        Assert.Contains("devices=" + PlatformInterface.GetVendorID() + "&2=", line);
        Assert.Contains("&16=LinuxPlayer", line);
        Assert.EndsWith("success", line.Trim());

        // a new device install starts at 1: the server answers failCount:high+1, so it sends high+2 a second later
        string fresh = GameRun.Boot();
        Assert.True(GameRun.RealTimeUntil(() => PlayerPrefs.GetInt("loginCount") == 1, 1));
        // Half a real second with no high + 2 request shows that the retry is delayed rather than
        // sent at once.
        GameRun.RealTimeUntil(() => false, 0.5f);
        Assert.Equal(0, SysInfoRequests(high + 2));
        // The retry arrives within two more seconds, and the stored count then takes the number
        // the server asked for.
        Assert.True(GameRun.RealTimeUntil(() => SysInfoRequests(high + 2) == 1, 2));
        Assert.Equal(high + 2, PlayerPrefs.GetInt("loginCount"));
        // Nine game seconds and half a real second with still only one high + 2 line show that an
        // accepted count ends the resending.
        GameRun.Frames(9);
        GameRun.RealTimeUntil(() => false, 0.5f);
        Assert.Equal(1, SysInfoRequests(high + 2));

        // at the stored count it is refused with a count not above its own: it stops
        GameRun.Boot(WithLoginCount(high + 1));
        // This boot sends high + 2, which the server already holds, so a second line with that
        // count appears.
        Assert.True(GameRun.RealTimeUntil(() => SysInfoRequests(high + 2) == 2, 3));
        GameRun.Frames(9);
        GameRun.RealTimeUntil(() => false, 0.5f);
        // No third request follows, and the stored count stays at high + 2 after the refusal.
        Assert.Equal(2, SysInfoRequests(high + 2));
        Assert.Equal(high + 2, PlayerPrefs.GetInt("loginCount"));
    }

    /// <summary>
    /// Takes the Banner child of the first CPAds in the scene. Indexing the result throws if no
    /// CPAds exists yet.
    /// </summary>
    static GameObject Banner()
    {
        var ads = (CPAds)UnityEngine.Object.FindObjectsOfType(typeof(CPAds))[0];
        return ads.transform.Find("Banner").gameObject;
    }

    [Fact]
    public void TheBannerShowsOnYesAndOpensItsLink()
    {
        GameRun.Boot();
        GameRun.FillAndGo();
        // Three game seconds and one real second pass before Yes is pressed, which gives the
        // banner's image time to arrive.
        GameRun.Frames(3.1f);
        GameRun.RealTimeUntil(() => false, 1);
        GameRun.Click("Lable_Yes");
        Assert.Contains("CPAds/Banner [button] [image", Player.Screen());
        // A texture 4 pixels wide shows that the banner shows the image it was served, not an
        // empty sprite.
        Assert.Equal(4, Banner().GetComponent<Image>().sprite.texture.width);
        // Back hides the banner, and a second Yes brings it back so that it can be clicked.
        GameRun.Click("BtnBack");
        Assert.DoesNotContain("CPAds/Banner", Player.Screen());
        GameRun.Click("Lable_Yes");

        // Clicking the banner prints its link through OpenURL and hides the banner.
        Assert.Contains("OpenURL: http://ads.example/labs/cp_game/ads/banner.html", GameRun.Printed(() => GameRun.Click("CPAds/Banner")));
        Assert.DoesNotContain("CPAds/Banner", Player.Screen());
    }

    [Fact]
    public void ABannerAskedForBeforeItsImageShowsOnceLoaded()
    {
        GameRun.Boot();
        // One real second lets CPAds get its config before the banner is asked for. The banner
        // stays inactive until its image has loaded.
        System.Threading.Thread.Sleep(1000);
        CPAds.SetBannerShow(true);
        Assert.False(Banner().activeSelf);
        Assert.True(GameRun.RealTimeUntil(() => Banner().activeSelf, 3));

        // asked for as soon as CPAds starts, before its config has come back
        Engine.Quit();
        // Booting by hand and stepping single frames until a CPAds exists asks for the banner as
        // early as possible. GameRun.Boot would first run half a second of frames.
        Player.Boot(GameRun.Assets, GameRun.NewDataDir());
        while (UnityEngine.Object.FindObjectsOfType(typeof(CPAds)).Length == 0) Engine.Frame(0.05f);
        CPAds.SetBannerShow(true);
        Assert.True(GameRun.RealTimeUntil(() => Player.Screen().Contains("CPAds/Banner [button]"), 4));
    }

    [Fact]
    public void RewardVideoCallbacksSendAdRecords()
    {
        GameRun.Boot();
        // Clearing the flag first means the next assert proves that ShowRewardVideoAd set it.
        AD.hasPlayAD = false;
        // Taking the counts of ad=3, ad=5 and ad=4 lines before the call lets the poll below
        // expect exactly one new line of each.
        int completed = GameRun.ServerLog("&ad=3 ").Length, closed = GameRun.ServerLog("&ad=5 ").Length, failed = GameRun.ServerLog("&ad=4 ").Length;
        AD.ShowRewardVideoAd();
        Assert.True(AD.hasPlayAD);
        // A single failure callback must lead to one new line for each of the three ad codes
        // within three seconds.
        namespace_lk.LKSDK.RewardVideoFailCallback("500", "no fill");
        Assert.True(GameRun.RealTimeUntil(() => GameRun.ServerLog("&ad=3 ").Length == completed + 1
            && GameRun.ServerLog("&ad=5 ").Length == closed + 1 && GameRun.ServerLog("&ad=4 ").Length == failed + 1, 3));
    }

    [Fact]
    public void ShareAdAndBackSendTheirRecords()
    {
        GameRun.Boot();
        // A random tag makes this run's question unique in the server log.
        string tag = Guid.NewGuid().ToString("N");
        GameRun.Click("TxtStart");
        // The role button and theme/List/4 pick theme 4, which becomes the leading 4 of the shared
        // content.
        GameRun.Click("ImgRole");
        GameRun.Click("theme/List/4");
        GameRun.FillAndGo("Q " + tag, "Y", "N", "C");
        GameRun.Frames(3.1f);
        GameRun.Click("Lable_Yes");

        // In the share link the content is URL-encoded, with # as %23 and the space as +. The
        // server record checked next uses | between the same fields.
        Assert.Contains("ShareText:http://www.game-server.example/labs/cp_game/doyoulove/0.0.2/index.html?devices="
            + PlatformInterface.GetVendorID() + "&content=4%23Q+" + tag + "%23Y%23N%23C", GameRun.Printed(() => GameRun.Click("BtnShare")));
        Assert.True(GameRun.RealTimeUntil(() => GameRun.ServerLog("type=add_record").Length > 0
            && GameRun.ServerLog("content=4|Q+" + tag + "|Y|N|C -> 200 success").Length == 1, 3));

        int ad2 = GameRun.ServerLog("&ad=2 ").Length, ad1 = GameRun.ServerLog("&ad=1 ").Length;
        AD.hasPlayAD = false;
        // BtnAD must set hasPlayAD. The test then leaves the result, clears the flag, plays a
        // second round and presses Back, and expects one new ad=2 line and one new ad=1 line from
        // these steps.
        GameRun.Click("BtnAD");
        Assert.True(AD.hasPlayAD);
        GameRun.Click("Result/Image");
        AD.hasPlayAD = false;
        GameRun.FillAndGo();
        GameRun.Frames(3.1f);
        GameRun.Click("Lable_Yes");
        GameRun.Click("BtnBack");
        Assert.True(GameRun.RealTimeUntil(() => GameRun.ServerLog("&ad=2 ").Length == ad2 + 1 && GameRun.ServerLog("&ad=1 ").Length == ad1 + 1, 3));
    }

    [Fact]
    public void GetRequestsHandTheBodyAndFlagBack()
    {
        string tag = Guid.NewGuid().ToString("N");
        string url = "http://www.game-server.example/labs/cp_game/doyoulove.php?type=add_record&content=" + tag;
        string body = null;
        int flag = 0;
        // The flag 7 must come back to the callback unchanged, together with the reply body.
        HttpUtil.DoGetRequest(url, (b, f) => { flag = f; body = b; }, 7);
        // A null callback and an empty URL must not throw here. The asserts below check only the
        // first call's body and flag.
        HttpUtil.DoGetRequest(url + "-none", null, 8);
        HttpUtil.DoGetRequest("", (b, f) => body = "empty url", 9);
        // Polls at most 60 times at 50 ms, about three seconds. No frame is run while it waits, so
        // the callback has to arrive without the frame loop.
        for (int i = 0; i < 60 && body == null; i++) System.Threading.Thread.Sleep(50);
        Assert.Equal("success", body);
        Assert.Equal(7, flag);
        System.Threading.Thread.Sleep(300);
        Assert.Single(GameRun.ServerLog(tag));

        // A 404 is printed with its status text. body still holding "success" afterwards shows
        // that the failure did not hand the callback a new body.
        string failed = GameRun.Printed(() =>
        {
            HttpUtil.DoGetRequest("http://www.game-server.example/labs/cp_game/none.php", (b, f) => body = b, 10);
            System.Threading.Thread.Sleep(500);
        });
        Assert.Contains("(404) Not Found", failed);
        Assert.Equal("success", body);
    }
}
