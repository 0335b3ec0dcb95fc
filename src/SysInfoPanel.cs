using UI;
using UnityEngine;
using UnityEngine.UI;

public class SysInfoPanel : UIScene
{
    private string desc;
    private float autoCloseTime;

    public static void OpenWith(string _desc, float _autoCloseTime = -1)
    {
        SysInfoPanel f = UIManager.Instance.FindOrOpenScene<SysInfoPanel>(true, false);
        f.SetData(_desc, _autoCloseTime);
    }

    public override string PrefabPath { get { return "UIPanel/SysInfoPanel"; } }
    public override SceneGroup Group { get { return SceneGroup.FLOAT; } }
    /// <summary>
    /// Kept alive after closing so OpenWith can reuse it. OnClose resets the timer so an old
    /// countdown does not carry over.
    /// </summary>
    public override bool DestroyWhenClose { get { return false; } }

    protected override void OnUIResLoaded()
    {
        rootTransform.Find("TxtDesc").GetComponent<Text>().text = desc;
    }

    void SetData(string _desc, float _autoCloseTime)
    {
        desc = _desc;
        autoCloseTime = _autoCloseTime;
        if (HasLoaded)
        {
            rootTransform.Find("TxtDesc").GetComponent<Text>().text = desc;
        }
    }

    protected override void Tick(float delta)
    {
        // A non-positive time keeps the panel open until it is closed. 1.5 closes it after about
        // 1.5 s, counted with Time.deltaTime rather than the delta argument.
        if (autoCloseTime > 0)
        {
            autoCloseTime -= Time.deltaTime;
            if (autoCloseTime <= 0)
            {
                UIManager.Instance.CloseScene(this);
            }
        }
    }

    protected override void OnClose()
    {
        autoCloseTime = -1;
    }
}
