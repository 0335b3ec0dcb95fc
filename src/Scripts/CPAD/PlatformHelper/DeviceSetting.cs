/*
 * Reports a fixed brightness of 1 and grants audio recording permission for any tips text, without
 * making any platform call.
 */
using UnityEngine;

namespace PlatformHelper
{
    public class DeviceSetting
    {
        public static float screenBrightness
        {
           get
            {
                return 1f;
            }
            set
            {
                
            }

        }

		public static bool hasAudioRecordPermission(string tips)
		{
			return true;
		}
      
    }
	
}
