/*
 * Static entry points for local notifications and mail. The method bodies make no platform calls,
 * and the instance constructor sets nothing.
 */
using UnityEngine;

namespace PlatformHelper
{
    public class Notifications
    {
        public Notifications()
        {
        }

		public static void AddWeekLocalNotification(string _id, int hour, int min,int weekday, string title, string desc)
		{

		}

        public static void AddLocalNotification(uint repeatType, string _id, int year, int month, int day, int hour, int min, string title, string desc)
        {
           
        }

        public static void RemoveLocalNotification(string _id)
        {

        }

        public static void CallMailTo(string addresses, string CC, string BCC, string title, string message, string tips)
        {
            // A null or empty address list returns at once; any other input reaches the end with
            // no further steps.
            if (string.IsNullOrEmpty(addresses))
            {
                return;
            }           
        }
    }
}
