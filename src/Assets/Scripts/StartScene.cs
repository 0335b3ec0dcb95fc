/*
 * Boots the game. It creates the client proxy, initializes config and sound, resets and reloads
 * game data, then builds the UI root and waits for UIManager's onInitFinish event. That handler
 * opens LogoPanel and loads the Main scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Sprites;
using Config;
using UI;

public class StartScene : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        ClientProxy.Create();

        Singleton<ConfigManager>.Instance.Initialize();
        SoundSystem.Instance.Initialize();

        Singleton<GameManager>.Instance.ClearData();
        Singleton<GameManager>.Instance.InitData();


        // 注册事件，在初始化成功后会调用初始化函数
        UIManager.Instance.onInitFinish += onUIInitFinish;
        // 创建Root结构

        UIManager.Instance.CreateUIRootStructure();
    }
    /// <summary>
    /// UI初始化成功后的回调，用于第一界面的开启
    /// </summary>
    private void onUIInitFinish()
    {
        // Unsubscribes first, so a later onInitFinish cannot repeat the panel opening and the
        // scene load.
        UIManager.Instance.onInitFinish -= onUIInitFinish;
        UIManager.Instance.FindOrOpenScene<LogoPanel>(true, false);
        SceneManager.LoadScene("Main");
    }

    // Update is called once per frame
    void Update()
    {
        Singleton<ConfigManager>.Instance.Update();
        if (!Singleton<ConfigManager>.Instance.hasInit)
        {
            return;
        }
    }
}
