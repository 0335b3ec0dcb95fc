/*
 * Runs the input screen where the four texts are typed. It wires up the submit button, the
 * tutorial guides, the theme picker and the role image. On submit it checks all four fields,
 * stores them in GameManager.arrAnswer, then opens LoadingPanel and closes itself. Tutorial steps
 * 0 to 4 show Guide1 to Guide5 one at a time, and submitting records step 5, where ResponsePanel
 * takes over. The chosen theme goes into GameManager.theme, which ResponsePanel reads to pick its
 * prefab.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UI;

/// <summary>
/// SettingPanel相关逻辑
/// </summary>
public class SettingPanel : UIScene
{
    Text txt1;
    Text txt2;
    Text txt3;
    Text txt4;

    /// <summary>
    /// 关闭时保留
    /// </summary>
    public override bool DestroyWhenClose
    {
        get { return false; }
    }
    
    /// <summary>
    /// 预设体路径
    /// </summary>
    public override string PrefabPath
    {
        get { return "UIPanel/SettingPanel"; }
    }

    /// <summary>
    /// 当前面板所属组
    /// 同属一个组的互斥，不同组的界面可以并存
    /// </summary>
    public override SceneGroup Group
    {
        get { return SceneGroup.MAIN; }
    }

    private GameObject[] arrGoGuide;
    private GameObject goTheme;
    private Image imgRole;
    protected override void OnUIResLoaded()
    {
        // 初始化面板
        rootTransform.Find("Btn/Label").GetComponent<Button>().onClick.AddListener(BtnHandler);
        txt1 = rootTransform.Find("ImgTxt1/Text").GetComponent<Text>();
        txt2 = rootTransform.Find("ImgTxt2/Text").GetComponent<Text>();
        txt3 = rootTransform.Find("ImgTxt3/Text").GetComponent<Text>();
        txt4 = rootTransform.Find("ImgTxt4/Text").GetComponent<Text>();

        arrGoGuide = new GameObject[5];
        arrGoGuide[0] = rootTransform.Find("Guide1").gameObject;
        arrGoGuide[1] = rootTransform.Find("Guide2").gameObject;
        arrGoGuide[2] = rootTransform.Find("Guide3").gameObject;
        arrGoGuide[3] = rootTransform.Find("Guide4").gameObject;
        arrGoGuide[4] = rootTransform.Find("Guide5").gameObject;

        rootTransform.Find("Guide1/Btn").GetComponent<Button>().onClick.AddListener(Guide1BtnHandler);
        rootTransform.Find("Guide2/Btn").GetComponent<Button>().onClick.AddListener(Guide2BtnHandler);
        rootTransform.Find("Guide3/Btn").GetComponent<Button>().onClick.AddListener(Guide3BtnHandler);
        rootTransform.Find("Guide4/Btn").GetComponent<Button>().onClick.AddListener(Guide4BtnHandler);

        goTheme = rootTransform.Find("theme").gameObject;
        goTheme.SetActive(false);
        rootTransform.Find("theme/List/1").GetComponent<Button>().onClick.AddListener(Theme1Handler);
        rootTransform.Find("theme/List/2").GetComponent<Button>().onClick.AddListener(Theme2Handler);
        rootTransform.Find("theme/List/3").GetComponent<Button>().onClick.AddListener(Theme3Handler);
        rootTransform.Find("theme/List/4").GetComponent<Button>().onClick.AddListener(Theme4Handler);

        rootTransform.Find("ImgRole").GetComponent<Button>().onClick.AddListener(ImgRoleHandler);
        imgRole = rootTransform.Find("ImgRole/Img").GetComponent<Image>();

        // Shows Guide1 only if the saved guideStep is below 0. Otherwise the guides keep their
        // prefab state.
        ShowGuide(0);
    }
    /// <summary>
    /// Each GuideN button advances the tutorial to step N, which shows the next guide. Pressing a
    /// guide button after progress has passed that step does nothing.
    /// </summary>
    private void Guide1BtnHandler()
    {
        ShowGuide(1);
    }
    private void Guide2BtnHandler()
    {
        ShowGuide(2);
    }
    private void Guide3BtnHandler()
    {
        ShowGuide(3);
    }
    private void Guide4BtnHandler()
    {
        ShowGuide(4);
    }
    /// <summary>
    /// Each theme handler sets the theme number, swaps the role sprite to match and closes the
    /// picker. Theme 1 corresponds to ResponsePanel's default prefab.
    /// </summary>
    private void Theme1Handler()
    {
        Singleton<GameManager>.Instance.theme = 1;
        imgRole.overrideSprite = Resources.Load<Sprite>("Atlas/theme1");
        goTheme.SetActive(false);
    }
    private void Theme2Handler()
    {
        Singleton<GameManager>.Instance.theme = 2;
        imgRole.overrideSprite = Resources.Load<Sprite>("Atlas/theme2");
        goTheme.SetActive(false);
    }
    private void Theme3Handler()
    {
        Singleton<GameManager>.Instance.theme = 3;
        imgRole.overrideSprite = Resources.Load<Sprite>("Atlas/theme3");
        goTheme.SetActive(false);
    }
    private void Theme4Handler()
    {
        Singleton<GameManager>.Instance.theme = 4;
        imgRole.overrideSprite = Resources.Load<Sprite>("Atlas/theme4");
        goTheme.SetActive(false);
    }
    private void ImgRoleHandler()
    {
        goTheme.SetActive(true);
    }
    private void ShowGuide(int step)
    {
        // Uses the same forward-only rule as ResponsePanel.ShowGuide, but here the guide index
        // equals the step. That means step 5 and above hide every guide.
        if (step <= Singleton<GameManager>.Instance.guideStep) return;

        Singleton<GameManager>.Instance.guideStep = step;
        Singleton<GameManager>.Instance.SaveData();

        for (int i = 0; i < arrGoGuide.Length; i++)
        {
            arrGoGuide[i].SetActive(step == i);
        }
    }
    private void BtnHandler()
    {
        // All four fields must be non-empty. Otherwise a notice is shown for 2 seconds and nothing
        // is stored.
        if (string.IsNullOrEmpty(txt1.text) || string.IsNullOrEmpty(txt2.text) || string.IsNullOrEmpty(txt3.text) || string.IsNullOrEmpty(txt4.text))
        {
            SysInfoPanel.OpenWith("总有一些事要经历，有一些人要面对，有些字该填的还是要填。", 2f);
            return;
        }
        // Step 5 hides all guides on this panel and matches the first step ResponsePanel shows.
        ShowGuide(5);
        // '#' is replaced with '-' because ResponsePanel joins these answers with '#' when
        // sharing. ResponsePanel reads the slots as question, Yes label, No label and confession.
        Singleton<GameManager>.Instance.arrAnswer[0] = txt1.text.Replace('#', '-');
        Singleton<GameManager>.Instance.arrAnswer[1] = txt2.text.Replace('#', '-');
        Singleton<GameManager>.Instance.arrAnswer[2] = txt3.text.Replace('#', '-');
        Singleton<GameManager>.Instance.arrAnswer[3] = txt4.text.Replace('#', '-');
        SoundSystem.Instance.PlayUI("btn");
        UIManager.Instance.FindOrOpenScene<LoadingPanel>(true, false);
        UIManager.Instance.CloseScene(this);
    }

    /// <summary>
    /// 关闭时调用(命令删除时调用)
    /// </summary>
    protected override void OnClose()
    {
    }
}
