/*
 * Drives the whole game through its screens as a player would: each test boots it, clicks and
 * types by path, runs frames for set seconds, and checks open panels, the printed screen, playing
 * sounds, saved preferences and ad callbacks. Paths and screen lines follow Player's format, where
 * each listed object shows its path, then [button], [image …] and quoted text as it has them.
 */
using System.Collections.Generic;
using System.IO;
using Config;
using UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class FlowTests
{
    /// <summary>
    /// Returns null when no scene of that type is open, which the tests use to check that a panel
    /// closed.
    /// </summary>
    static T Open<T>() where T : UIScene { return UIManager.Instance.FindScene<T>(); }
    static string Screen() { return Player.Screen(); }

    [Fact]
    public void StartShowsTheLogoWithItsMusicAndLoadsMain()
    {
        GameRun.Boot();
        Assert.NotNull(Open<LogoPanel>());
        // Cloned panels carry the (Clone) suffix in their paths.
        Assert.Contains("LogoPanel(Clone)/TxtStart [button]", Screen());
        Assert.True(GameRun.Playing("BGM_Setting"));
        Assert.Equal("Main", SceneManager.GetActiveScene().name);
        Assert.Single(Object.FindObjectsOfType(typeof(MainScene)));
        Assert.Empty(Object.FindObjectsOfType(typeof(StartScene)));

        // A stopped effect is expected to be gone from VFXManager after one frame.
        uint id = VFXManager.Instance.PlayAt(VFXManager.Empty_VFXffect, null, Vector3.zero);
        VFXManager.Instance.Get(id).Stop();
        Engine.Frame(0.05f);
        Assert.Null(VFXManager.Instance.Get(id));
    }

    [Fact]
    public void ConfigFilesAreParsedAtStart()
    {
        GameRun.Boot();
        Assert.True(ConfigManager.Instance.hasInit);
        var s = CfgSeries.Get(2);
        Assert.Equal("双翘全能", s.name);
        Assert.Equal(299, s.price);
        Assert.Equal(31.5f, s.length);
        Assert.Equal("平花与街式", s.desc);
        Assert.Null(CfgSeries.Get(99));
        Assert.Equal("星空", CfgPrint.Get(201).name);
        Assert.Equal(101, CfgPrint.GetFirstBySeries(1).id);
        Assert.Equal(2, CfgPrint.GetBySeries(1).Count);
        Assert.Null(CfgPrint.GetFirstBySeries(9));
        Assert.Empty(CfgPrint.GetBySeries(9));

        // After UnInitialize the config is loaded again under a comma-decimal culture, and
        // decimals must still read as with a dot.
        ConfigManager.Instance.UnInitialize();
        GameRun.CommaDecimals(() => GameRun.Boot());
        Assert.Equal(31.5f, CfgSeries.Get(2).length);
        Assert.Equal(9.5f, CfgSeries.Get(3).width);
    }

    [Fact]
    public void LogoStartOpensSettings()
    {
        GameRun.Boot();
        GameRun.Click("TxtStart");
        Assert.NotNull(Open<SettingPanel>());
        Assert.Null(Open<LogoPanel>());
        Assert.DoesNotContain("LogoPanel", Screen());
    }

    [Fact]
    public void LogoQQCopiesTheNumberAndToastsForOneAndAHalfSeconds()
    {
        GameRun.Boot();
        GameRun.Click("TxtQQ");
        Assert.Equal("123456789", UniPasteBoard.GetClipBoardString());
        Assert.Contains("SysInfoPanel(Clone)/TxtDesc \"复制成功！\"", Screen());
        GameRun.Frames(1.3f);
        // At 1.3 s the toast is still up and by 1.6 s it is gone, so it lasts about one and a half
        // seconds.
        Assert.Contains("复制成功！", Screen());
        GameRun.Frames(0.3f);
        Assert.DoesNotContain("复制成功！", Screen());
    }

    [Fact]
    public void SettingsWithAnEmptyFieldOnlyToast()
    {
        GameRun.Boot();
        GameRun.Click("TxtStart");
        // Only the first field is filled, so pressing go should just show the reminder toast and
        // stay on settings.
        Player.Type("ImgTxt1/Text", "Q");
        GameRun.Click("Btn/Label");
        Assert.Contains("有些字该填的还是要填。\"", Screen());
        Assert.NotNull(Open<SettingPanel>());
        Assert.Null(Open<LoadingPanel>());
        GameRun.Frames(2.1f);
        Assert.DoesNotContain("有些字该填的还是要填", Screen());
    }

    [Fact]
    public void SettingsTakeTheAnswersAndOpenLoading()
    {
        GameRun.Boot();
        GameRun.FillAndGo("Do you#love me", "Yes", "No", "I do");
        // A # in the answer is expected to come back as -.
        Assert.Equal(new[] { "Do you-love me", "Yes", "No", "I do" }, GameManager.Instance.arrAnswer);
        Assert.NotNull(Open<LoadingPanel>());
        Assert.Null(Open<SettingPanel>());
        Assert.DoesNotContain("SettingPanel", Screen());
    }

    [Fact]
    public void ThemeListSetsTheThemeAndItsResponseScreen()
    {
        GameRun.Boot();
        GameRun.Click("TxtStart");
        GameRun.Click("ImgRole");
        Assert.Contains("theme/List/3 [button] [image theme3]", Screen());
        GameRun.Click("theme/List/3");
        Assert.Equal(3, GameManager.Instance.theme);
        Assert.Contains("ImgRole/Img [image theme3]", Screen());
        Assert.DoesNotContain("theme/List", Screen());
        GameRun.FillAndGo();
        GameRun.Frames(3.1f);
        Assert.Contains("ResponsePanel_2(Clone)/Question", Screen());

        // Booting again in the same test checks that theme 1 leads to ResponsePanel rather than
        // ResponsePanel_2.
        GameRun.Boot();
        GameRun.Click("TxtStart");
        GameRun.Click("ImgRole");
        GameRun.Click("theme/List/1");
        GameRun.FillAndGo();
        GameRun.Frames(3.1f);
        Assert.Contains("ResponsePanel(Clone)/Question", Screen());
    }

    [Fact]
    public void GuideStepsAreShownInTurnAndGoOnAfterARestart()
    {
        string data = GameRun.Boot();
        GameRun.Click("TxtStart");
        for (int i = 1; i <= 4; i++)
        {
            Assert.Contains("SettingPanel(Clone)/Guide" + i + "/Btn", Screen());
            GameRun.Click("Guide" + i + "/Btn");
        }
        // The space after Guide5 keeps a longer name such as Guide50 from matching, since a listed
        // path is always followed by a space.
        Assert.Contains("SettingPanel(Clone)/Guide5 ", Screen());
        GameRun.FillAndGo();
        Assert.Equal(5, GameManager.Instance.guideStep);

        // Booting with the same data folder checks that the guide step survives a restart.
        GameRun.Boot(data);
        Assert.Equal(5, GameManager.Instance.guideStep);
        GameRun.FillAndGo();
        Assert.DoesNotContain("Guide", Screen());
        GameRun.Frames(3.1f);
        Assert.Contains("ResponsePanel(Clone)/Guide1 ", Screen());
        for (int i = 2; i <= 4; i++)
        {
            GameRun.Click("Btn_No");
            Assert.Contains("ResponsePanel(Clone)/Guide" + i + " ", Screen());
        }
        // A fourth No leaves the fourth guide in place; only Yes moves on to the fifth.
        GameRun.Click("Btn_No");
        Assert.Contains("ResponsePanel(Clone)/Guide4 ", Screen());
        GameRun.Click("Lable_Yes");
        Assert.Contains("ResponsePanel(Clone)/Guide5 ", Screen());
        GameRun.Click("Result/Image");
        Assert.Equal(10, GameManager.Instance.guideStep);
        Assert.DoesNotContain("Guide", Screen());
        // Preferences are saved in PlayerPrefs.txt in the data folder as the name, a tab, and the
        // value.
        Assert.Contains("guideStep\t10", File.ReadAllText(Path.Combine(data, "PlayerPrefs.txt")));
    }

    [Fact]
    public void LoadingStopsSoundsFillsTheBarOverThreeSecondsThenResponds()
    {
        GameRun.Boot();
        GameRun.FillAndGo();
        Assert.False(GameRun.Playing("BGM_Setting"));
        // "fill 0.0" matches any fill printed as 0.00 to 0.09, and "fill 0.5" below matches 0.50
        // to 0.59.
        Assert.Contains("BarBg/Bar [image fill 0.0", Screen());
        GameRun.Frames(1.45f);
        Assert.Contains("BarBg/Bar [image fill 0.5", Screen());
        // About 3.05 s in total closes loading and opens the response panel.
        GameRun.Frames(1.6f);
        Assert.Null(Open<LoadingPanel>());
        Assert.NotNull(Open<ResponsePanel>());
    }

    [Fact]
    public void TheNoButtonRunsAwayAndYesShowsTheConfession()
    {
        GameRun.Boot();
        GameRun.FillAndGo("Q?", "Sure", "Never", "Love you");
        GameRun.Frames(3.1f);
        string s = Screen();
        Assert.Contains("Question/Lable_Question \"Q?\"", s);
        Assert.Contains("Btn_Yes/Lable_Yes [button] \"Sure\"", s);
        Assert.Contains("Btn_No/Lable_No \"Never\"", s);
        Assert.True(GameRun.Playing("BGM_Game"));

        var no = ((Button)System.Array.Find(Object.FindObjectsOfType(typeof(Button)), b => b.name == "Btn_No")).gameObject;
        var spots = no.transform.parent.Find("BtnNoPos");
        // Each click moves the button to the next spot under BtnNoPos, from child 1 to child 4 and
        // then back to child 1, never child 0 in these clicks.
        foreach (int k in new[] { 1, 2, 3, 4, 1 })
        {
            GameRun.Click("Btn_No");
            Assert.Equal(spots.GetChild(k).position, no.transform.position);
            Assert.Equal(spots.GetChild(k).localRotation, no.transform.localRotation);
            Assert.True(GameRun.Playing("btn2"));
            GameRun.Frames(0.5f);
        }
        GameRun.Click("Lable_Yes");
        Assert.DoesNotContain("Question/", Screen());
        Assert.Contains("Result/Lable_Confession \"Love you\"", Screen());
        Assert.True(GameRun.Playing("Finish"));
    }

    [Fact]
    public void ResultImageReturnsToTheLogoAndBackShowsOneAdOnce()
    {
        GameRun.Boot();
        GameRun.FillAndGo("Q", "Y", "N", "C");
        GameRun.Frames(3.1f);
        GameRun.Click("Lable_Yes");
        GameRun.Click("Result/Image");
        Assert.Null(Open<ResponsePanel>());
        Assert.NotNull(Open<LogoPanel>());

        // The ad flag and the completed callback are cleared first, so whatever sets them below
        // comes from this run.
        AD.hasPlayAD = false;
        namespace_lk.LKSDK.RewardVideoPlayCompletedCallback = null;
        GameRun.Click("TxtStart");
        // The settings are expected to keep the answers from the run before.
        Assert.Contains("ImgTxt4/Text \"C\"", Screen());
        GameRun.Click("Btn/Label");
        GameRun.Frames(3.1f);
        GameRun.Click("Lable_Yes");
        GameRun.Click("BtnBack");
        Assert.Contains("Question/Lable_Question", Screen());
        Assert.True(AD.hasPlayAD);
        Assert.NotNull(namespace_lk.LKSDK.RewardVideoPlayCompletedCallback);
        // Clearing the callback again lets the second Back show that no ad is set up a second
        // time.
        namespace_lk.LKSDK.RewardVideoPlayCompletedCallback = null;
        GameRun.Click("Lable_Yes");
        GameRun.Click("BtnBack");
        Assert.Null(namespace_lk.LKSDK.RewardVideoPlayCompletedCallback);
    }

    [Fact]
    public void ASecondToastReusesTheCachedPanel()
    {
        GameRun.Boot();
        SysInfoPanel.OpenWith("first", 0.5f);
        var panel = Open<SysInfoPanel>();
        GameRun.Frames(1);
        // A 0.5 s toast is expected closed after one second.
        Assert.Null(Open<SysInfoPanel>());
        SysInfoPanel.OpenWith("second", 1);
        // The second toast reuses the very same panel, and only one TxtDesc exists.
        Assert.Same(panel, Open<SysInfoPanel>());
        Assert.Contains("SysInfoPanel(Clone)/TxtDesc \"second\"", Screen());
        Assert.Single(Object.FindObjectsOfType(typeof(Text)), t => ((Text)t).name == "TxtDesc");
    }

    [Fact]
    public void ConfirmAnswersYesOrNoAndCloses()
    {
        GameRun.Boot();
        var answers = new List<bool>();
        ConfirmPanel.OpenWith("Sure?", answers.Add);
        Assert.Contains("ConfirmPanel(Clone)/TxtDesc \"Sure?\"", Screen());
        GameRun.Click("BtnYes");
        Assert.Null(Open<ConfirmPanel>());
        ConfirmPanel.OpenWith("Really?", answers.Add);
        Assert.Contains("\"Really?\"", Screen());
        // The fuller path picks the confirm panel's own No, since Player picks the last of several
        // matches.
        GameRun.Click("ConfirmPanel(Clone)/BtnNo");
        Assert.Null(Open<ConfirmPanel>());
        Assert.Equal(new[] { true, false }, answers);
    }

    [Fact]
    public void QuittingSavesTheGameData()
    {
        string data = GameRun.Boot();
        GameManager.Instance.guideStep = 7;
        // Quitting alone, with no save call, is expected to write the preferences file.
        Engine.Quit();
        Assert.Contains("guideStep\t7", File.ReadAllText(Path.Combine(data, "PlayerPrefs.txt")));
    }
}
