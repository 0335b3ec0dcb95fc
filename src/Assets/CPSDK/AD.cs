/*
 * A static helper around the LKSDK ad calls. Init starts the SDK with the app credentials.
 * ShowRewardVideoAd marks an ad as played, installs new fail, completed and closed callbacks on
 * the SDK, then asks the SDK to show a rewarded video tagged with the device vendor ID. Each
 * callback logs its event and reports it to the game server with an HTTP GET, using a different ad
 * value for each outcome.
 */
using System;
using UnityEngine;

public static class AD
{
    private static Action<string, int> interstitialCallback;
    private static Action<string, int> normalCallback;
    private static Action<string, int> splashCallback;
    private static Action<string, string> rewardFailCallback;
    private static Action<string> rewardCompletedCallback;
    private static Action<string> rewardClosedCallback;

    public static void Init()
    {
        namespace_lk.LKSDK.Initialize("YOUR_APP_ID", "YOUR_APP_KEY");
        Debug.LogError("LKSDK-Initialize" + "YOUR_APP_ID");
    }
    
    /// <summary>
    /// 广告是否被观看过
    /// </summary>
    public static bool hasPlayAD = false;

    /// <summary>
    /// 展示奖励广告
    /// </summary>
    public static void ShowRewardVideoAd()
    {
        // The flag is set before the SDK is asked to show anything, so a video that then fails
        // still counts as played. ResponsePanel.BtnBackHandler skips the ad while this flag is
        // true.
        hasPlayAD = true;
        // The callbacks are assigned with '=' on every call, so they replace whatever handlers
        // were set by an earlier call rather than stacking on top of them.
        namespace_lk.LKSDK.RewardVideoFailCallback = (string errorCode, string errorMsg) =>
        {
            Debug.LogError("LKSDK-Unity onRewardVideoFail: errorCode = " + errorCode + ",errorMsg==" + errorMsg);
            
            string url = "http://www.game-server.example/labs/cp_game/doyoulove.php?type=add_ad_record&username=doyoulove&devices=" + PlatformInterface.GetVendorID() + "&ad=4";
            HttpUtil.DoGetRequest(url, HttpHandler, 0, 10000);
            return;
        };
        namespace_lk.LKSDK.RewardVideoPlayCompletedCallback = (string msg) =>
        {
            Debug.LogError("LKSDK-Unity RewardVideoPlayCompletedCallback: " + msg);
            string url = "http://www.game-server.example/labs/cp_game/doyoulove.php?type=add_ad_record&username=doyoulove&devices=" + PlatformInterface.GetVendorID() + "&ad=3";
            HttpUtil.DoGetRequest(url, HttpHandler, 0, 10000);
            return;
        };
        namespace_lk.LKSDK.RewardVideoClosedCallback = (string msg) =>
        {
            Debug.LogError("LKSDK-Unity RewardVideoClosedCallback: " + msg);
            string url = "http://www.game-server.example/labs/cp_game/doyoulove.php?type=add_ad_record&username=doyoulove&devices=" + PlatformInterface.GetVendorID() + "&ad=5";
            HttpUtil.DoGetRequest(url, HttpHandler, 0, 10000);
            return;
        };
        namespace_lk.LKSDK.ShowRewardedVideo("YOUR_REWARD_SLOT_ID", PlatformInterface.GetVendorID());
    }
    /// <summary>
    /// This is the shared response handler for the three report requests. It only logs the returned
    /// text and ignores flag.
    /// </summary>
    private static void HttpHandler(string text, int flag)
    {
        Debug.LogError("HttpHandler: " + text);
    }
}
