/*
 * Shows a progress bar that fills over three seconds of real time, then replaces itself with
 * ResponsePanel.
 */
using UI;
using UnityEngine;
using UnityEngine.UI;

public class LoadingPanel : UIScene
{
    private float startTime;
    private Image imgBar;

    public override string PrefabPath { get { return "UIPanel/LoadingPanel"; } }
    public override SceneGroup Group { get { return SceneGroup.FLOAT; } }

    protected override void OnUIResLoaded()
    {
        startTime = Time.realtimeSinceStartup;
        imgBar = rootTransform.Find("BarBg/Bar").GetComponent<Image>();
        imgBar.fillAmount = 0;

        SoundSystem.Instance.StopAll();
    }

    protected override void Tick(float delta)
    {
        float tmpSpend = Time.realtimeSinceStartup - startTime;

        // Real time ignores time scale; after 1.5 s the bar is half full, and at 3 s the panel
        // closes.
        float prog = tmpSpend / 3f;
        imgBar.fillAmount = prog;

        if (prog >= 1)
        {
            UIManager.Instance.CloseScene(this);
            UIManager.Instance.FindOrOpenScene<ResponsePanel>(true, false);
        }
    }

    protected override void OnClose()
    {
    }
}
