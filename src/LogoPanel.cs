/*
 * Starts background music and wires two buttons: one closes this panel and opens SettingPanel, the
 * other copies a fixed string to the clipboard and plays a click sound.
 */
using UI;
using UnityEngine;
using UnityEngine.UI;

public class LogoPanel : UIScene
{
    public override string PrefabPath { get { return "UIPanel/LogoPanel"; } }
    public override SceneGroup Group { get { return SceneGroup.FLOAT; } }

    protected override void OnUIResLoaded()
    {
        SoundSystem.Instance.PlayBGMusic("BGM_Setting");

        rootTransform.Find("TxtStart").GetComponent<Button>().onClick.AddListener(BtnStartHandler);
        rootTransform.Find("TxtQQ").GetComponent<Button>().onClick.AddListener(BtnQQHandler);
    }

    void BtnStartHandler()
    {
        UIManager.Instance.CloseScene(this);
        UIManager.Instance.FindOrOpenScene<SettingPanel>(true, false);
    }

    void BtnQQHandler()
    {
        //系统文本框拷贝做不到 手机自带的
        UniPasteBoard.SetClipBoardString("123456789");
        var str = UniPasteBoard.GetClipBoardString();
        Debug.LogError("GetClipBoardString=" + str);
        // The clipboard is read back, and the toast shown for 1.5 seconds appears only when that
        // read returns text.
        if (!string.IsNullOrEmpty(str))
        {
            SysInfoPanel.OpenWith("复制成功！", 1.5f);
        }

        SoundSystem.Instance.PlayUI("click");
    }

    protected override void OnClose()
    {
        
    }
}
