/*
 * Shows a pop-up yes/no dialog with a text and reports the choice through a callback before
 * closing. OpenWith may reach SetData before or after the prefab loads, so the text is applied by
 * whichever of SetData and OnUIResLoaded runs once the root exists.
 */
using System;
using UI;
using UnityEngine;
using UnityEngine.UI;

public class ConfirmPanel : UIScene
{
    private string desc;
    private Action<bool> callbackAction;

    public static void OpenWith(string _desc, Action<bool> _callbackAction)
    {
        ConfirmPanel f = UIManager.Instance.FindOrOpenScene<ConfirmPanel>(true, false);
        f.SetData(_desc, _callbackAction);
    }

    public override string PrefabPath { get { return "UI/Panel/Common/ConfirmPanel"; } }
    public override SceneGroup Group { get { return SceneGroup.POP; } }

    protected override void OnUIResLoaded()
    {
        rootTransform.Find("BtnYes").GetComponent<Button>().onClick.AddListener(BtnYesClick);
        rootTransform.Find("BtnNo").GetComponent<Button>().onClick.AddListener(BtnNoClick); ;
        rootTransform.Find("TxtDesc").GetComponent<Text>().text = desc;
    }

    void SetData(string _desc, Action<bool> _callbackAction = null)
    {
        callbackAction = _callbackAction;
        desc = _desc;
        // If the prefab has not loaded yet, OnUIResLoaded shows this text later.
        if (HasLoaded)
        {
            rootTransform.Find("TxtDesc").GetComponent<Text>().text = desc;
        }
    }

    void BtnYesClick()
    {
        if (callbackAction != null)
        {
            callbackAction(true);
        }
        UIManager.Instance.CloseScene(this);
    }

    void BtnNoClick()
    {
        if (callbackAction != null)
        {
            callbackAction(false);
        }
        UIManager.Instance.CloseScene(this);
    }

    protected override void OnClose()
    {
        // Clears the callback so the closed panel holds no reference to the caller's handler.
        callbackAction = null;
    }
}
