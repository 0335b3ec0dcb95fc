/*
 * Gives the directory used for downloaded files: a StreamingAssets folder under persistentDataPath
 * on iOS and Android, otherwise the app's streamingAssetsPath.
 */
using UnityEngine;

/// <summary>
/// 文件路径相关的处理
/// 获取相关路径
/// </summary>
public static class PathUtils
{
    static string _DownloadPath = string.Empty;
    public static string DownloadPath
    {
        get
        {
            // Computed on first read and cached for later reads.
            if (string.IsNullOrEmpty(_DownloadPath))
            {
                if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
                {
                    _DownloadPath = Application.persistentDataPath + "/StreamingAssets";
                }
                else
                {
                    _DownloadPath = Application.streamingAssetsPath;
                }
            }
            return _DownloadPath;
        }
    }
}
