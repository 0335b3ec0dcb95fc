/*
 * Forwards named calls to methods on the current Unity Android activity through JNI. The helpers
 * catch and log every exception, so on other platforms they only log. GetVendorID uses Unity's
 * device identifier instead.
 */
using UnityEngine;
using PlatformHelper;

public class PlatformInterface
{
	static void callSdkApi(string apiName, params object[] args)
	{
		try
		{
			using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				if (jc == null)
				{
					return;
				}
				using (var jo = jc.GetStatic<AndroidJavaObject>("currentActivity"))
				{
					if (jo != null)
					{
						jo.Call(apiName, args);
					}
				}
			}
		}
		catch (System.Exception e)
		{
            Debug.LogError(e.ToString());
		}
	}
	
	/// <summary>
	/// Returns the Java method's string, or an empty string when the activity is missing or the
	/// call throws.
	/// </summary>
	static string callSdkApiWithReturn(string apiName, params object[] args)
	{
		try
		{
			using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				if (jc == null)
				{
					return string.Empty;
				}
				using (var jo = jc.GetStatic<AndroidJavaObject>("currentActivity"))
				{
					if (jo != null)
					{
						return jo.Call<string>(apiName, args);
					}
				}
			}
		}
		catch (System.Exception e)
		{
            Debug.LogError(e.ToString());
		}

		return string.Empty;
	}

	public static void HideSplash()
	{
		callSdkApi("HideSplash");
	}
	



	public static void RestartApp(int delay)
	{
		callSdkApi("RestartApp",delay);
	}

	public static bool ExitApp()
	{
		callSdkApi("ExitApp");
		// Reports true whether or not the Java call succeeded.
		return true;
	}

	public static string GetVendorID()
	{
		return SystemInfo.deviceUniqueIdentifier;
	}

	
}
