/*
 * Exposes device facts through static getters that return cached static fields. Initialize only
 * sets the available RAM to 501, and no other code in this class assigns the fields. As a result,
 * the string getters return null and the numeric ones return 0.
 */
using UnityEngine;
using System;

namespace PlatformHelper
{
    public class DevicesInfo
    {
		private static string m_brand = null;
        private static string m_model = null;
        private static string m_imei = null;
        private static string m_imsi = null;
        private static string m_number = null;
        private static string m_simOperator = null;
        private static double m_maxRAM = 0;
        private static double m_avavibleRAM = 0;
        private static string m_cpuName = null;
        private static string m_cpuFrequency = null;
        private static int m_cpuCores = 0;

        /// <summary>
        /// Can be called any number of times; each call sets the RAM figure back to 501.
        /// </summary>
        public static void Initialize()
        {
            // The value is in megabytes, and GetAvavibleRAM returns it unchanged.
            m_avavibleRAM = 501;                                //MB
        
            try
            {
              
            }
            catch (Exception e)
            {
                Debug.LogError(e.ToString());
            }
        }

        public static string GetPhoneBrand()
        {
            return m_brand;
        }

        public static string GetPhoneModel()
        {
            return m_model;
        }

        public static string GetPhoneImei()
        {
            return m_imei;
        }

        public static string GetPhoneImsi()
        {
            return m_imsi;
        }

        public static string GetPhoneNumber()
        {
            return m_number;
        }

        public static string GetSimOperator()
        {
            return m_simOperator;
        }

        public static double GetPhoneMaxRAM()
        {
            return m_maxRAM;
        }

        public static double GetAvavibleRAM()
        {
            return m_avavibleRAM;
        }

        public static string GetPhoneCPUName()
        {
            return m_cpuName;
        }

        /// <summary>
        /// Returns 0 on every call.
        /// </summary>
        public static double GetPhoneCPUFrequency()
        {
            return 0;
        }

        public static int GetPhoneCores()
        {
            return m_cpuCores;
        }
        
    }
   
}
