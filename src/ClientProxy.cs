/*
 * Creates one persistent object that sets the frame rate and keeps the screen awake, initialises
 * services on Start, drives CmdManager each frame with a clamped delta and saves game data when
 * destroyed.
 */
using CPAD;
using UnityEngine;

public class ClientProxy : MonoBehaviour {

    private static ClientProxy _inst = null;

    public static void Create() {
        if (_inst != null)
            return;
        var go = new GameObject("[ClientProxy]");
        DontDestroyOnLoad(go);

        _inst = go.AddComponent<ClientProxy>();
    }

    void Start () {
        Application.targetFrameRate = 15;
        Screen.sleepTimeout = SleepTimeout.NeverSleep; // 屏幕常亮

        Zenvivia.Instance.Init();

        CPAds.Init(Application.identifier, PlatformInterface.GetVendorID(), ADBannerType.BOTTOM);
        AD.Init();
    }

	void Update()
	{
		//CmdManager
		float delta = Time.deltaTime;
		// At 15 fps the delta is about 0.067 s, so commands receive 0.033 s instead.
		if (delta > 0.033f)
		{
			delta = 0.033f;
		}
		CmdManager.Instance.Update(delta);
    }

    void OnDestroy() {
        GameManager.Instance.SaveData();
    }
}
