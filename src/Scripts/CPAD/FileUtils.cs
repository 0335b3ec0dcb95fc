/// <summary>
/// Builds platform-dependent paths for writable files and asset bundles: WritablePath is recomputed
/// on each call, while GetAssetRoot caches its first result in _AssetRoot.
/// </summary>
public static class FileUtils
	{
		static string streamingAssetsPath = UnityEngine.Application.streamingAssetsPath;
		static string dataPath = UnityEngine.Application.dataPath;

		public static string WritablePath
		{
			get
			{
				string path = string.Empty;
				// The path always ends with a slash, so callers can append file names, as
				// DevicesOperator does with "photo".
				if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer || UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android)
				{
					path = UnityEngine.Application.persistentDataPath + "/";
				}
				else
				{
					path = UnityEngine.Application.persistentDataPath + "/Documents/";
				}
				return path;
			}
		}

		
		/// <summary>
		/// Assetbundle 路径
		/// </summary>
		private static string _AssetRoot = string.Empty;


		/// <summary>
		/// 获取路径
		/// </summary>
		public static string GetAssetRoot()
		{
			if (!string.IsNullOrEmpty(_AssetRoot)) return _AssetRoot;

			// On iOS and Android the root lies under persistentDataPath; elsewhere it is the
			// streamingAssetsPath captured at class load.
			if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer)
				_AssetRoot = UnityEngine.Application.persistentDataPath + "/StreamingAssets";
			else if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android)
				_AssetRoot = UnityEngine.Application.persistentDataPath + "/StreamingAssets";
			else
                _AssetRoot = streamingAssetsPath;

			return _AssetRoot;
		}
	}
