/*
 * Loads the config text files one after another from the streaming assets Config folder and hands
 * each to its parser. Initialize registers the files in order and starts the first request; Update
 * must then be called every frame until hasInit turns true, each finished request being decoded,
 * parsed and followed by the next. UnInitialize resets the state and clears the parsed tables so
 * Initialize can start again.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Config
{
    public class ConfigManager : Singleton<ConfigManager>
    {
        private bool _hasInit = false;
        public bool hasInit { get { return _hasInit; } private set { _hasInit = value; } }
        private List<string> listFile;
        private List<Action<string>> listParseFunc;
        private int currIndex;
        private WWW www;

        public void Initialize()
        {
            // A non-null listFile means loading is already under way, so a second call does not
            // restart it.
            if (hasInit || listFile != null)
            {
                return;
            }

            currIndex = -1;
            listFile = new List<string>();
            listParseFunc = new List<Action<string>>();
            AddConfig(CfgSeries.file, CfgSeries.Parse);
            AddConfig(CfgPrint.file, CfgPrint.Parse);
            
            LoadNext();
        }

        public void UnInitialize()
        {
            hasInit = false;
            listFile = null;
            www = null;

			CfgSeries.UnInitialize();
			CfgPrint.UnInitialize();
        }

        private void AddConfig(string file, Action<string> action)
        {
            listFile.Add(file);
            listParseFunc.Add(action);
        }

        public void Update()
        {
            if (hasInit)
            {
                return;
            }

            if (www != null && www.isDone)
            {
                // The bytes are decoded as UTF-16 little-endian, so the files must be saved in
                // that encoding.
                string str = System.Text.Encoding.Unicode.GetString(www.bytes);
                www.Dispose();
                www = null;
                listParseFunc[currIndex](str);
                LoadNext();
            }
        }

        private void LoadNext()
        {
            currIndex++;
            if (currIndex >= listFile.Count)
            {
                hasInit = true;
                listFile = null;
                listParseFunc = null;
                return;
            }

            string path = Application.streamingAssetsPath + "/Config/" + listFile[currIndex];
            if (Application.platform != RuntimePlatform.Android)
            {
                path = "file://" + path;
            }
            www = new WWW(path);
        }
    }
}
