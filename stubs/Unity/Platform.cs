// Stand-in for the Unity engine's platform side (UnityEngine): Application, Screen, SystemInfo, Time, Debug,
// Input, RectTransformUtility and the Android bridge, which throws off Android as Unity does.
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public static class Application
    {
        public static string dataPath { get; internal set; }
        public static string streamingAssetsPath { get { return dataPath + "/StreamingAssets"; } }
        public static string persistentDataPath { get; internal set; }
        /// <summary>
        /// Fixed values here, unlike Unity, which reports the running platform and the player's own
        /// settings.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static bool isEditor { get { return false; } }
        public static int targetFrameRate { get; set; } = -1;
        public static string identifier { get { return "com.example.doyoulove"; } }
        public static string productName { get { return "doyoulove"; } }
        public static string version { get { return "1.0"; } }
        public static bool genuine { get { return true; } }
        public static string installerName { get { return string.Empty; } }
        public static ApplicationInstallMode installMode { get { return ApplicationInstallMode.Unknown; } }
        public static SystemLanguage systemLanguage
        {
            get
            {
                // Only Chinese and English are recognised and every other culture gives Unknown,
                // while Unity maps many more languages.
                switch (CultureInfo.CurrentCulture.TwoLetterISOLanguageName)
                {
                    case "zh": return SystemLanguage.Chinese;
                    case "en": return SystemLanguage.English;
                }
                return SystemLanguage.Unknown;
            }
        }

        /// <summary>
        /// Only prints the address, unlike Unity, which opens it.
        /// </summary>
        public static void OpenURL(string url) { Console.WriteLine("OpenURL: " + url); }
        /// <summary>
        /// Only sets Engine.quitRequested, unlike Unity, which shuts the player down.
        /// </summary>
        public static void Quit() { Engine.quitRequested = true; }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at a 1080 by 1920 screen, unlike Unity, which reports the real window size.
        /// </summary>
        public static int width { get { return 1080; } }
        public static int height { get { return 1920; } }
        public static int sleepTimeout { get; set; }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public static class SystemInfo
    {
        static readonly string uniqueId = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(
            File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName))).ToLowerInvariant();
        public static string deviceUniqueIdentifier { get { return uniqueId; } }
        public static string deviceModel { get { return "PC"; } }
        public static string deviceName { get { return Environment.MachineName; } }
        public static DeviceType deviceType { get { return DeviceType.Desktop; } }
        public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }
        public static OperatingSystemFamily operatingSystemFamily { get { return OperatingSystemFamily.Linux; } }
        public static int processorCount { get { return Environment.ProcessorCount; } }
        public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 20); } }
        public static BatteryStatus batteryStatus { get { return BatteryStatus.Unknown; } }
        public static float batteryLevel { get { return -1; } }
    }

    /// <summary>Advanced by the frames the host runs.</summary>
    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float time { get; private set; }
        public static float realtimeSinceStartup { get; private set; }

        internal static void Advance(float dt)
        {
            deltaTime = dt;
            time += dt;
            // realtimeSinceStartup advances by each frame's dt here, unlike Unity, where it
            // follows the wall clock.
            realtimeSinceStartup += dt;
        }

        internal static void Reset() { deltaTime = time = realtimeSinceStartup = 0; }
    }

    public static class Debug
    {
        static void Write(string level, object message) { Console.Error.WriteLine("[" + level + "] " + message); }
        public static void Log(object message) { Write("Log", message); }
        public static void LogWarning(object message) { Write("Warning", message); }
        public static void LogError(object message) { Write("Error", message); }
        public static void LogException(Exception e) { Write("Exception", e); }
    }

    /// <summary>No pointer on the stand-in: the player clicks buttons directly.</summary>
    public static class Input
    {
        public static Vector3 mousePosition { get { return Vector3.zero; } }
    }

    /// <summary>Screen points map to UI world points with the screen's centre at the origin.</summary>
    public static class RectTransformUtility
    {
        /// <summary>
        /// The camera is ignored and the result is always true, unlike Unity, which can return
        /// false when the point misses the rectangle's plane.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            Vector3 world = screenPoint - new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }

        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            return (Vector2)worldPoint + new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
        }
    }

    public class AndroidJavaObject : IDisposable
    {
        internal AndroidJavaObject() { throw new Exception("AndroidJavaObject is only supported on Android"); }
        public void Call(string methodName, params object[] args) { }
        public T Call<T>(string methodName, params object[] args) { return default(T); }
        public void CallStatic(string methodName, params object[] args) { }
        public T GetStatic<T>(string fieldName) { return default(T); }
        public void Dispose() { }
    }

    public sealed class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) { }
    }

    public enum RuntimePlatform { IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }
    public enum DeviceType { Unknown, Handheld, Console, Desktop }
    public enum OperatingSystemFamily { Other, MacOSX, Windows, Linux }
    public enum BatteryStatus { Unknown, Charging, Discharging, NotCharging, Full }
    public enum SystemLanguage { Chinese = 6, English = 10, Unknown = 42 }
    public enum ApplicationInstallMode { Unknown, Store, DeveloperBuild, Adhoc, Enterprise, Editor }
}
