// Stand-in for Unity's AssetBundleManager sample, in the form the game's copy has (global namespace, one instance,
// bundle variants ld/hd). No bundle is on this machine: every bundle "exists", downloads in a frame and holds blank
// placeholder assets; a level load is made from SceneManager's scene table.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace AssetBundles
{
	internal static class Utility
	{
		public const string AssetBundlesOutputPath = "AssetBundles";
	}
}

public class LoadedAssetBundle
{
	public AssetBundle m_AssetBundle;
	public int m_ReferencedCount;

	public LoadedAssetBundle(AssetBundle assetBundle)
	{
		m_AssetBundle = assetBundle;
		m_ReferencedCount = 1;
	}
}

public class AssetBundleManager : MonoBehaviour
{
	public enum BundleVariantLevel
	{
		ld,
		hd
	}

	public static class VariantLevel
	{
		public const BundleVariantLevel Basic = BundleVariantLevel.ld;
		public const BundleVariantLevel High = BundleVariantLevel.hd;
	}

	public delegate void DownloadEvent(string assetBundleName, string message);

	static AssetBundleManager sInstance;

	public static BundleVariantLevel variantLevel = BundleVariantLevel.hd;
	public static string baseDownloadingURL = "http://127.0.0.1/AssetBundles/";

	readonly Dictionary<string, LoadedAssetBundle> m_LoadedAssetBundles = new Dictionary<string, LoadedAssetBundle>();
	readonly Dictionary<string, AssetBundleDownloadOperation> m_Downloading = new Dictionary<string, AssetBundleDownloadOperation>();
	readonly Dictionary<string, string> m_DownloadingErrors = new Dictionary<string, string>();
	readonly List<AssetBundleLoadOperation> m_InProgress = new List<AssetBundleLoadOperation>();
	AssetBundleManifest m_Manifest;

	public event DownloadEvent OnDownloadFinished;
	public event DownloadEvent OnDownloadError;

	public static AssetBundleManager instance
	{
		get
		{
			if (sInstance == null)
			{
				sInstance = FindObjectOfType<AssetBundleManager>();
				if (sInstance == null)
				{
					sInstance = new GameObject("AssetBundleManager").AddComponent<AssetBundleManager>();
				}
			}
			return sInstance;
		}
	}

	public static bool exists
	{
		get { return sInstance != null; }
	}

	public static T ConvertObject<T>(Object obj) where T : Object
	{
		if (obj == null)
		{
			return null;
		}
		var typed = obj as T;
		if (typed != null)
		{
			return typed;
		}
		var go = obj as GameObject;
		if (go != null && typeof(Component).IsAssignableFrom(typeof(T)))
		{
			return (T)(object)go.GetComponent(typeof(T));
		}
		return AssetBundle.BlankAsset(obj.name, typeof(T)) as T;
	}

	void Awake()
	{
		if (sInstance != null && sInstance != this)
		{
			return;
		}
		sInstance = this;
		DontDestroyOnLoad(gameObject);
	}

	void OnDestroy()
	{
		if (sInstance == this)
		{
			sInstance = null;
		}
	}

	public bool isReady
	{
		get { return true; }
	}

	public bool isLoading
	{
		get
		{
			m_InProgress.RemoveAll(op => op.IsDone());
			return m_InProgress.Count > 0 || m_Downloading.Count > 0;
		}
	}

	public AssetBundleManifest assetBundleManifest
	{
		get
		{
			if (m_Manifest == null)
			{
				m_Manifest = new AssetBundleManifest { name = "AssetBundleManifest" };
			}
			return m_Manifest;
		}
	}

	public string GetBaseDownloadURL()
	{
		return baseDownloadingURL;
	}

	public string RemapVariantName(string assetBundleName)
	{
		int dot = assetBundleName.IndexOf('.');
		var baseName = dot < 0 ? assetBundleName : assetBundleName.Substring(0, dot);
		return baseName + "." + variantLevel;
	}

	public Hash128 GetHashForBundle(string assetBundleName)
	{
		return assetBundleManifest.GetAssetBundleHash(assetBundleName);
	}

	public bool AssetBundleExists(string assetBundleName)
	{
		return !string.IsNullOrEmpty(assetBundleName);
	}

	public bool ExistsAndBundleIsDownloaded(string assetBundleName, string assetName)
	{
		return AssetBundleExists(assetBundleName) && (IsAssetBundleLoaded(assetBundleName) || Caching.IsVersionCached(GetBaseDownloadURL() + assetBundleName, GetHashForBundle(assetBundleName)));
	}

	public int FileCount(string assetBundleName)
	{
		int count = IsAssetBundleLoaded(assetBundleName) ? 0 : 1;
		foreach (var dependency in assetBundleManifest.GetAllDependencies(assetBundleName))
		{
			if (!IsAssetBundleLoaded(dependency))
			{
				count++;
			}
		}
		return count;
	}

	public bool IsAssetBundleLoaded(string assetBundleName)
	{
		return m_LoadedAssetBundles.ContainsKey(assetBundleName);
	}

	public LoadedAssetBundle GetLoadedAssetBundle(string assetBundleName, out string error)
	{
		return GetLoadedAssetBundle(assetBundleName, out error, false);
	}

	/// <summary>
	/// Dependencies are not checked here, unlike Unity's sample, which returns null while a
	/// dependency is still downloading.
	/// </summary>
	public LoadedAssetBundle GetLoadedAssetBundle(string assetBundleName, out string error, bool remap)
	{
		if (remap)
		{
			assetBundleName = RemapVariantName(assetBundleName);
		}
		if (m_DownloadingErrors.TryGetValue(assetBundleName, out error))
		{
			return null;
		}
		LoadedAssetBundle bundle;
		m_LoadedAssetBundles.TryGetValue(assetBundleName, out bundle);
		return bundle;
	}

	/// <summary>
	/// isLoadingAssetBundleManifest is ignored and no dependencies are loaded, unlike Unity's
	/// sample, which loads a bundle's dependencies unless it is loading the manifest.
	/// </summary>
	public void LoadAssetBundle(string assetBundleName, bool isLoadingAssetBundleManifest)
	{
		LoadedAssetBundle bundle;
		if (m_LoadedAssetBundles.TryGetValue(assetBundleName, out bundle))
		{
			bundle.m_ReferencedCount++;
			return;
		}
		if (m_Downloading.ContainsKey(assetBundleName))
		{
			return;
		}
		var download = new AssetBundleDownloadOperation(this, assetBundleName);
		m_Downloading[assetBundleName] = download;
		EngineLoop.AddPending(download);
	}

	internal void FinishDownload(AssetBundleDownloadOperation download)
	{
		m_Downloading.Remove(download.assetBundleName);
		if (download.error != null)
		{
			m_DownloadingErrors[download.assetBundleName] = download.error;
			if (OnDownloadError != null)
			{
				OnDownloadError(download.assetBundleName, download.error);
			}
			return;
		}
		m_LoadedAssetBundles[download.assetBundleName] = download.assetBundle;
		Caching.MarkCached(download.GetSourceURL(), GetHashForBundle(download.assetBundleName));
		if (OnDownloadFinished != null)
		{
			OnDownloadFinished(download.assetBundleName, download.GetSourceURL());
		}
	}

	void Track(AssetBundleLoadOperation operation)
	{
		m_InProgress.Add(operation);
		EngineLoop.AddPending(operation);
	}

	public AssetBundleLoadAssetOperation LoadAssetAsync(string assetBundleName, string assetName)
	{
		return LoadAssetAsync(assetBundleName, assetName, typeof(Object));
	}

	public AssetBundleLoadAssetOperation LoadAssetAsync(string assetBundleName, string assetName, Type type)
	{
		LoadAssetBundle(assetBundleName, false);
		var operation = new AssetBundleLoadAssetOperationFull(this, assetBundleName, assetName, type);
		Track(operation);
		return operation;
	}

	public AssetBundleLoadOperation LoadLevelAsync(string assetBundleName, string levelName, bool isAdditive)
	{
		LoadAssetBundle(assetBundleName, false);
		var operation = new AssetBundleLoadLevelOperation(this, assetBundleName, levelName, isAdditive);
		Track(operation);
		return operation;
	}

	public void UnloadAssetBundle(string assetBundleName)
	{
		LoadedAssetBundle bundle;
		// no name (a scene that came with its level, not from a bundle): nothing to unload
		if (assetBundleName == null || !m_LoadedAssetBundles.TryGetValue(assetBundleName, out bundle))
		{
			return;
		}
		// Dependencies stay loaded, unlike Unity's sample, which unloads them along with the
		// bundle.
		if (--bundle.m_ReferencedCount <= 0)
		{
			bundle.m_AssetBundle.Unload(false);
			m_LoadedAssetBundles.Remove(assetBundleName);
		}
	}

	public void UnloadAssetBundleDelayed(string assetBundleName)
	{
		UnloadAssetBundle(assetBundleName);
	}

	public void UnloadAllBundles()
	{
		foreach (var bundle in m_LoadedAssetBundles.Values)
		{
			bundle.m_AssetBundle.Unload(false);
		}
		m_LoadedAssetBundles.Clear();
		m_DownloadingErrors.Clear();
	}
}
