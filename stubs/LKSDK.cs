// Stand-in for the LKSDK rewarded-video ad SDK (namespace_lk.LKSDK) that AD.cs calls. It plays no real ad:
// a show before Initialize fails; after it, the completed then the closed callback are called.
using System;

namespace namespace_lk
{
    public static class LKSDK
    {
        static bool initialized;
        public static Action<string, string> RewardVideoFailCallback;
        public static Action<string> RewardVideoPlayCompletedCallback;
        public static Action<string> RewardVideoClosedCallback;

        public static void Initialize(string appId, string appKey) { initialized = true; }

        public static void ShowRewardedVideo(string slotId, string userId)
        {
            if (!initialized)
            {
                if (RewardVideoFailCallback != null) RewardVideoFailCallback("-1", "LKSDK not initialized");
                return;
            }
            if (RewardVideoPlayCompletedCallback != null) RewardVideoPlayCompletedCallback(slotId);
            if (RewardVideoClosedCallback != null) RewardVideoClosedCallback(slotId);
        }
    }
}
