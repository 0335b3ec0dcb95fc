/*
 * Drives the question-and-answer panel. After the prefab for the current theme loads, it fills in
 * the question, the two button labels and the confession text from GameManager.arrAnswer, wires up
 * the buttons and shows the Question view. Pressing No advances the tutorial and moves the No
 * button to its next preset spot; pressing Yes switches to the Result view. From the Result view,
 * the buttons go back to the question, share the answers, show a rewarded ad or return to
 * LogoPanel. Tutorial steps 5 to 9 map to Guide1 through Guide5, and progress is saved in
 * GameManager.guideStep.
 */
using UnityEngine;
using UnityEngine.UI;
using UI;
using CPAD;

/// <summary>
/// ResponsePanel相关逻辑
/// </summary>
public class ResponsePanel : UIScene
{
    private Transform transBtnNo;
    private Transform[] arrPosTrans;
    private int currPosIndex;

    /// <summary>
    /// Starts at 5, the first tutorial step this panel owns. BtnNoHandler raises it, up to a
    /// maximum of 8.
    /// </summary>
    private int currGuideStep = 5;
    private GameObject[] arrGoGuide;
    private GameObject goQuestion;
    private GameObject goResult;
    /// <summary>
    /// 预设体路径
    /// </summary>
    public override string PrefabPath
    {
        get
        {
            // Themes 2 to 4 each pick their own prefab variant. Theme 1 and any other value fall
            // through to the default prefab.
            switch (Singleton<GameManager>.Instance.theme)
            {
                case 2:
                    return "UIPanel/ResponsePanel_1";
                case 3:
                    return "UIPanel/ResponsePanel_2";
                case 4:
                    return "UIPanel/ResponsePanel_3";
            }
            return "UIPanel/ResponsePanel";
        }
    }

    /// <summary>
    /// 当前面板所属组
    /// 同属一个组的互斥，不同组的界面可以并存
    /// </summary>
    public override SceneGroup Group
    {
        get { return SceneGroup.FIRST; }
    }

    protected override void OnUIResLoaded()
    {
        // 初始化面板
        rootTransform.Find("Question/Lable_Question").GetComponent<Text>().text = Singleton<GameManager>.Instance.arrAnswer[0];
        rootTransform.Find("Question/Btn_No/Lable_No").GetComponent<Text>().text = Singleton<GameManager>.Instance.arrAnswer[2];
        rootTransform.Find("Question/Btn_Yes/Lable_Yes").GetComponent<Text>().text = Singleton<GameManager>.Instance.arrAnswer[1];
        rootTransform.Find("Result/Lable_Confession").GetComponent<Text>().text = Singleton<GameManager>.Instance.arrAnswer[3];

        rootTransform.Find("Question/Btn_Yes/Lable_Yes").GetComponent<Button>().onClick.AddListener(BtnYesHandler);
        rootTransform.Find("Result/Image").GetComponent<Button>().onClick.AddListener(BtnExitHandler);
        rootTransform.Find("Result/BtnBack").GetComponent<Button>().onClick.AddListener(BtnBackHandler);
        rootTransform.Find("Result/BtnShare").GetComponent<Button>().onClick.AddListener(BtnShareHandler);
        rootTransform.Find("Result/BtnAD").GetComponent<Button>().onClick.AddListener(BtnADHandler);
        goQuestion = rootTransform.Find("Question").gameObject;
        goQuestion.SetActive(true);
        goResult = rootTransform.Find("Result").gameObject;
        goResult.SetActive(false);


        // A guide's index in this array is its tutorial step minus 5.
        arrGoGuide = new GameObject[5];
        arrGoGuide[0] = rootTransform.Find("Guide1").gameObject;
        arrGoGuide[1] = rootTransform.Find("Guide2").gameObject;
        arrGoGuide[2] = rootTransform.Find("Guide3").gameObject;
        arrGoGuide[3] = rootTransform.Find("Guide4").gameObject;
        arrGoGuide[4] = rootTransform.Find("Guide5").gameObject;

        transBtnNo = rootTransform.Find("Question/Btn_No");
        transBtnNo.GetComponent<Button>().onClick.AddListener(BtnNoHandler);

        // The children of BtnNoPos are the spots the No button jumps between, taken in child
        // order.
        Transform transBtnNoPos = rootTransform.Find("Question/BtnNoPos");
        int len = transBtnNoPos.childCount;
        arrPosTrans = new Transform[len];
        for (int i = 0; i < len; i++)
        {
            arrPosTrans[i] = transBtnNoPos.GetChild(i);
        }
        SoundSystem.Instance.PlayBGMusic("BGM_Game");

        // When guideStep already equals 5, lowering it by one lets ShowGuide(5) pass its
        // forward-only check. This way Guide1 reappears each time the panel opens at that stage.
        // Later progress shows nothing here.
        if (Singleton<GameManager>.Instance.guideStep == currGuideStep)
        {
            Singleton<GameManager>.Instance.guideStep--;
        }
        ShowGuide(currGuideStep);
    }
    public void UpdateInfo()
    {
    }
    private void BtnYesHandler()
    {
        goQuestion.SetActive(false);
        goResult.SetActive(true);

        ShowGuide(9);
        SoundSystem.Instance.PlayUI("Finish");

        // The banner is shown only while the Result view is up. The exit and back handlers hide it
        // again.
        CPAds.SetBannerShow(true);
    }
    private void BtnExitHandler()
    {
        // Step 10 has no Guide object, so this call hides every guide while recording that the
        // tutorial is finished.
        ShowGuide(10);
        UIManager.Instance.CloseScene(this);
        UIManager.Instance.FindOrOpenScene<LogoPanel>(true, false);

        CPAds.SetBannerShow(false);
    }
    private void BtnBackHandler()
    {
        // ShowGuide(10) is always evaluated first. It returns true the first time the tutorial
        // finishes here, which skips the ad on that press. After that, the ad is offered only
        // while AD.hasPlayAD is false. The report is sent right after the show request, without
        // waiting for the ad.
        if (!ShowGuide(10) && !AD.hasPlayAD)
        {
            AD.ShowRewardVideoAd();

            string url = "http://www.game-server.example/labs/cp_game/doyoulove.php?type=add_ad_record&username=doyoulove&devices=" + PlatformInterface.GetVendorID() + "&ad=1";
            HttpUtil.DoGetRequest(url, HttpHandler, 0, 10000);
        }
        goQuestion.SetActive(true);
        goResult.SetActive(false);
        CPAds.SetBannerShow(false);
    }
    private void HttpHandler(string text, int flag)
    {
    }
    private void BtnShareHandler()
    {
        // Joins the theme and the four answers with '#'. SettingPanel strips '#' from the answers,
        // so the separator stays unambiguous. Zenvivia gets the raw string, and the share link
        // gets a URL-escaped copy.
        string content = Singleton<GameManager>.Instance.theme
            + "#" + Singleton<GameManager>.Instance.arrAnswer[0]
            + "#" + Singleton<GameManager>.Instance.arrAnswer[1]
            + "#" + Singleton<GameManager>.Instance.arrAnswer[2]
            + "#" + Singleton<GameManager>.Instance.arrAnswer[3];
        Zenvivia.Instance.AddDoYouLoveRecord(content);

        content = WWW.EscapeURL(content);
        ShareUtil.Instance.ShareText("[say yes]", "http://www.game-server.example/labs/cp_game/doyoulove/0.0.2/index.html?devices=" + PlatformInterface.GetVendorID() + "&content=" + content);
    }
    private void BtnADHandler()
    {
        // Unlike the back button, this shows the ad on every press, whatever AD.hasPlayAD says.
        AD.ShowRewardVideoAd();

        string url = "http://www.game-server.example/labs/cp_game/doyoulove.php?type=add_ad_record&username=doyoulove&devices=" + PlatformInterface.GetVendorID() + "&ad=2";
        HttpUtil.DoGetRequest(url, HttpHandler, 0, 10000);
    }
    private void BtnNoHandler()
    {
        // Successive No presses move the tutorial through steps 6, 7 and 8, then stop advancing
        // it.
        if (currGuideStep < 8)
        {
            currGuideStep++;
            ShowGuide(currGuideStep);
        }
        
        // Index 0 is skipped: the first press goes to spot 1, and wrapping also returns to 1. With
        // 4 spots, the button visits 1, 2, 3, 1, 2 and so on. BtnNoPos needs at least two children
        // for index 1 to exist.
        currPosIndex++;
        if (currPosIndex >= arrPosTrans.Length)
        {
            currPosIndex = 1;
        }
        transBtnNo.position = arrPosTrans[currPosIndex].position;
        transBtnNo.localRotation = arrPosTrans[currPosIndex].localRotation;
        SoundSystem.Instance.PlayUI("btn2");
    }
    /// <summary>
    /// Moves only forward. A step at or below the saved guideStep returns false and changes
    /// nothing. Otherwise the method saves the step, shows the guide at index step - 5, hides the
    /// others and returns true.
    /// </summary>
    private bool ShowGuide(int step)
    {
        if (step <= Singleton<GameManager>.Instance.guideStep) return false;

        Singleton<GameManager>.Instance.guideStep = step;
        Singleton<GameManager>.Instance.SaveData();

        for (int i = 0; i < arrGoGuide.Length; i++)
        {
            arrGoGuide[i].SetActive(step - 5 == i);
        }
        return true;
    }
    
    /// <summary>
    /// 关闭时调用(命令删除时调用)
    /// </summary>
    protected override void OnClose()
    {
    }
}
