/*
 * Keeps a per-install ID in a file under FileUtils.WritablePath. The id getter runs Init once,
 * which reads the first line of that file or, when the file is absent, generates and writes a new
 * ID. If file work throws, the ID lives only in memory and is not saved.
 */
using UnityEngine;
using System;
using System.IO;

namespace PlatformHelper
{
	public class SoftID
	{
		private static string s_softID = string.Empty;
		private const string KDeviceSoftIDFile = "soft-id-v2.data";
		
		private static bool hasInit = false;

		public static string id
		{
			get
			{
				Init();
				// An empty file makes ReadLine return null, which ends up here as "gen_failed".
				if (string.IsNullOrEmpty(s_softID))
				{
					s_softID = "gen_failed";
				}
				return s_softID;
			}
		}

		//生成新的软件ID的实现, 年月日时分秒 + 3位随机数
		private static string GenerateID()
		{
			// Gives 16 timestamp digits plus Next(100, 999), whose upper bound is exclusive (so
			// 100 to 998), for 19 characters in all.
			string time = DateTime.Now.ToString("yyyyMMddHHmmssff");
			System.Random rd = new System.Random(DateTime.Now.Millisecond);
			return time + rd.Next(100, 999);
		}

		public static void Init()
		{
			if (hasInit)
			{
				return;
			}
			// Set before any file work, so a failing attempt is not retried.
			hasInit = true;
			string newId = string.Empty;
			string filePath = Path.Combine(FileUtils.WritablePath, KDeviceSoftIDFile);
			try
			{
				if (!File.Exists(filePath))
				{					
					newId = GenerateID();
					//we need to create directory first
					if (!Directory.Exists(FileUtils.WritablePath))
					{
						Directory.CreateDirectory(FileUtils.WritablePath);                        
					}
					
					FileStream fs = File.Open(filePath, FileMode.Create, FileAccess.ReadWrite);
					if (fs != null)
					{
						//create new ID
						StreamWriter sw = new StreamWriter(fs);
						sw.WriteLine(newId);
						sw.Close();
						fs.Close();
					}
					else
					{
						Debug.LogError("Create file failed: " + filePath);
					}
				}
				else
				{
					FileStream fs = File.Open(filePath, FileMode.Open);
					if (fs != null)
					{
						StreamReader reader = new StreamReader(fs);
						newId = reader.ReadLine();
						reader.Close();
						fs.Close();
					}
					else
					{
						Debug.LogError("Open file failed: " + filePath);
					}
				}
			}
			catch (Exception)
			{
				newId = GenerateID();
			}
			s_softID = newId;
		}
		
	}
}
