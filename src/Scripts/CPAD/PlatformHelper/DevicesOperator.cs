/*
 * Groups static device helpers: URL opening, a quit that PlayerPrefs controls, and building the
 * photo path under FileUtils.WritablePath.
 */
using UnityEngine;

namespace PlatformHelper
{
    public class DevicesOperator
    {
        public static string photoPath = null;

        public static void RestartGame()
        {
            
        }

        public const string KForceKillPrefsKey = "force_kill_enable";


        static void BuildPhotosPathName()
        {            
            // WritablePath ends in a slash, so this names an entry called photo inside it.
            photoPath = FileUtils.WritablePath + "photo";
        }

		public static void ShowPhotoChooseDialog(int cuttingWidth, int cuttiongHight, int index, int compressQuality,bool showCamera)
        {
            BuildPhotosPathName();
           
        }

		public static void OpenUrl(string url)
		{
			Application.OpenURL(url);
		}        

		public static void exit()
		{

		}

		public static string getAresTypeName
        {
            get {
                return "ARES_CHS";
            }
        }

		public static void ForceKill()
		{
			// Quits only when the key exists and holds a nonzero int; a missing key counts as
			// disabled.
			bool flag = UnityEngine.PlayerPrefs.HasKey(KForceKillPrefsKey) && UnityEngine.PlayerPrefs.GetInt(KForceKillPrefsKey) != 0;
			if (flag)
			{
				Application.Quit();
			}
		}
        
    }
}
