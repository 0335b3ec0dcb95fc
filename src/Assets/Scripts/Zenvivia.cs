/*
 * A lazily created helper that survives scene loads and reports to the game server over HTTP GET.
 * Until the server confirms, it resends a device and app info request every 8 seconds, tagged with
 * a login count kept in PlayerPrefs. The server's reply either ends the retries or raises the
 * count and triggers a quicker retry. AddDoYouLoveRecord separately sends a shared answer record
 * and ignores the reply.
 */
using UnityEngine;
using System;

public class Zenvivia : MonoBehaviour
{
    private string strSysInfoReq;
    private bool sendSysInfoOk;
    private float sendSysInfoDelta;
    private int loginCount = 1;

    public static Zenvivia _inst = null;
    public static Zenvivia Instance
    {
        get
        {
            // The first access creates a GameObject that is kept across scene loads and attaches
            // this component to it. Later accesses return that same instance.
            if (_inst == null)
            {
                GameObject obj = new GameObject("[Zenvivia]");
                DontDestroyOnLoad(obj);
                _inst = obj.AddComponent<Zenvivia>();
            }
            return _inst;
        }
    }
    public void Init()
    {

    }
    void Update()
    {
        if (!sendSysInfoOk)
        {
            // sendSysInfoDelta starts at 0, so the first request goes out on the first frame.
            // Later requests wait 8 seconds unless a failCount reply shortened the wait.
            sendSysInfoDelta -= Time.deltaTime;
            if (sendSysInfoDelta <= 0f)
            {
                sendSysInfoDelta = 8f;
                SendSysInfo();
            }
        }
    }
    public void AddDoYouLoveRecord(string content)
    {
        // The '#' separators from ResponsePanel become '|' before the content is URL-escaped.
        string str = content.Replace('#', '|');
        string req = "http://www.game-server.example/labs/cp_game/doyoulove.php?type=add_record&username=doyoulove&platform=" + Application.platform + "&devices=" + PlatformInterface.GetVendorID() + "&content=" + WWW.EscapeURL(str);
        HttpUtil.DoGetRequest(req, OnAddDoYouLoveRecord, 0, 10000);
    }
    private void OnAddDoYouLoveRecord(string ret, int flag)
    {

    }
    private void SendSysInfo()
    {
        // The request and the count increment are built once per instance. Retries reuse the same
        // request and change only the count suffix, which comes from loginCount.
        if (string.IsNullOrEmpty(strSysInfoReq))
        {
            loginCount = PlayerPrefs.GetInt("loginCount", 0);
            loginCount++;
            strSysInfoReq = "http://www.game-server.example/labs/cp_game/doyoulove.php?type=set_sys_info&devices=" + PlatformInterface.GetVendorID()
                + "&2=" + SystemInfo.deviceModel
                + "&3=" + SystemInfo.deviceName
                + "&4=" + SystemInfo.deviceType
                + "&5=" + SystemInfo.operatingSystem
                + "&6=" + SystemInfo.operatingSystemFamily
                + "&7=" + SystemInfo.processorCount
                + "&8=" + SystemInfo.systemMemorySize
                + "&9=" + Application.systemLanguage
                + "&10=" + SystemInfo.batteryStatus
                + "&11=" + SystemInfo.batteryLevel
                + "&12=" + Application.genuine
                + "&13=" + Application.identifier
                + "&14=" + Application.installerName
                + "&15=" + Application.installMode
                + "&16=" + Application.platform
                + "&17=" + Application.productName
                + "&18=" + Application.version;
        }

        // The count is saved on every send, so the next launch continues from it. For example, a
        // stored 3 sends count=4 now and count=5 on the next run.
        PlayerPrefs.SetInt("loginCount", loginCount);
        PlayerPrefs.Save();

        HttpUtil.DoGetRequest(strSysInfoReq + "&count=" + loginCount, OnSendSysInfo, 0, 10000);
    }
    private void OnSendSysInfo(string ret, int flag)
    {
        // A failCount:N reply with N above the local count sets the count to N+1 and retries after
        // about a second. For example, a count of 4 and failCount:7 becomes 8. If N is at or below
        // the count, or fails to parse and becomes 0, the retries stop. Any other reply keeps the
        // 8-second loop running.
        if (ret == "success")
        {
            sendSysInfoOk = true;
        }
        else if (ret.StartsWith("failCount:"))
        {
            string[] ss = ret.Split(':');
            int c;
            int.TryParse(ss[1], out c);
            if (c > loginCount)
            {
                loginCount = (c + 1);
                sendSysInfoDelta = 1;
            }
            else
            {
                sendSysInfoOk = true;
            }
        }
    }
}
