// Stand-in for Unity's AssetBundleManager sample: its load operations. They complete over frames as the sample's do:
// the bundle "downloads" on the next frame (there is no bundle file: it holds blank placeholder assets), then an asset
// load finishes one frame later, and a level load goes through SceneManager's scene table.
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

public abstract class AssetBundleLoadOperation : IEnumerator, EngineLoop.IPending
{
	public object Current
	{
		get { return null; }
	}

	public bool MoveNext()
	{
		return !IsDone();
	}

	public void Reset()
	{
	}

	bool EngineLoop.IPending.Poll()
	{
		return !Update();
	}

	public abstract bool Update();

	public abstract bool IsDone();
}

public class AssetBundleDownloadOperation : AssetBundleLoadOperation
{
	readonly AssetBundleManager m_Manager;
	readonly int m_StartFrame;
	bool m_Done;

	public string assetBundleName { get; private set; }
	public LoadedAssetBundle assetBundle { get; protected set; }
	public string error { get; protected set; }

	internal AssetBundleDownloadOperation(AssetBundleManager manager, string assetBundleName)
	{
		m_Manager = manager;
		this.assetBundleName = assetBundleName;
		m_StartFrame = Time.frameCount;
	}

	public string GetSourceURL()
	{
		return m_Manager.GetBaseDownloadURL() + assetBundleName;
	}

	public override bool Update()
	{
		if (m_Done)
		{
			return false;
		}
		if (Time.frameCount <= m_StartFrame)
		{
			return true;
		}
		m_Done = true;
		assetBundle = new LoadedAssetBundle(new AssetBundle(assetBundleName));
		m_Manager.FinishDownload(this);
		return false;
	}

	public override bool IsDone()
	{
		return m_Done;
	}
}

public class AssetBundleLoadLevelOperation : AssetBundleLoadOperation
{
	protected string m_AssetBundleName;
	protected string m_LevelName;
	protected bool m_IsAdditive;
	protected string m_DownloadingError;
	protected AsyncOperation m_Request;
	readonly AssetBundleManager m_Manager;
	bool m_Failed;

	public AssetBundleLoadLevelOperation(string assetbundleName, string levelName, bool isAdditive) : this(AssetBundleManager.instance, assetbundleName, levelName, isAdditive)
	{
	}

	internal AssetBundleLoadLevelOperation(AssetBundleManager manager, string assetbundleName, string levelName, bool isAdditive)
	{
		m_Manager = manager;
		m_AssetBundleName = assetbundleName;
		m_LevelName = levelName;
		m_IsAdditive = isAdditive;
	}

	public string error
	{
		get { return m_DownloadingError; }
	}

	public float progress
	{
		get { return m_Request == null ? (IsDone() ? 1f : 0f) : m_Request.progress; }
	}

	public override bool Update()
	{
		if (m_Request != null || m_Failed)
		{
			return false;
		}
		var bundle = m_Manager.GetLoadedAssetBundle(m_AssetBundleName, out m_DownloadingError, false);
		if (bundle == null)
		{
			// On a bundle error this stub ends the operation, where the sample's Update keeps
			// returning true.
			if (m_DownloadingError != null)
			{
				m_Failed = true;
				return false;
			}
			return true;
		}
		// Unlike the sample, which loads m_LevelName as given, the scene comes from SceneTable and
		// falls back to one named like the bundle; if neither exists, the operation ends with this
		// error and a warning.
		var scene = SceneTable.Contains(m_LevelName) ? m_LevelName : (SceneTable.Contains(m_AssetBundleName) ? m_AssetBundleName : null);
		if (scene == null)
		{
			m_DownloadingError = "There is no scene '" + m_LevelName + "' in the scene table (asset bundle '" + m_AssetBundleName + "').";
			Debug.LogWarning(m_DownloadingError);
			m_Failed = true;
			return false;
		}
		m_Request = SceneManager.LoadSceneAsync(scene, m_IsAdditive ? LoadSceneMode.Additive : LoadSceneMode.Single);
		return false;
	}

	public override bool IsDone()
	{
		if (m_Request == null && m_DownloadingError != null)
		{
			return true;
		}
		return m_Request != null && m_Request.isDone;
	}
}

public abstract class AssetBundleLoadAssetOperation : AssetBundleLoadOperation
{
	public abstract Object GetAsset();

	public abstract T GetAsset<T>() where T : Object;
}

public class AssetBundleLoadAssetOperationFull : AssetBundleLoadAssetOperation
{
	protected string m_AssetBundleName;
	protected string m_AssetName;
	protected string m_DownloadingError;
	protected Type m_Type;
	protected AssetBundleRequest m_Request;
	readonly AssetBundleManager m_Manager;
	int m_RequestFrame;

	internal AssetBundleLoadAssetOperationFull(AssetBundleManager manager, string bundleName, string assetName, Type type)
	{
		m_Manager = manager;
		m_AssetBundleName = bundleName;
		m_AssetName = assetName;
		m_Type = type;
	}

	public string error
	{
		get { return m_DownloadingError; }
	}

	public override Object GetAsset()
	{
		return IsDone() && m_Request != null ? m_Request.asset : null;
	}

	public override T GetAsset<T>()
	{
		return AssetBundleManager.ConvertObject<T>(GetAsset());
	}

	public override bool Update()
	{
		if (m_Request != null)
		{
			if (!m_Request.isDone && Time.frameCount > m_RequestFrame)
			{
				m_Request.Complete();
			}
			return !m_Request.isDone;
		}
		var bundle = m_Manager.GetLoadedAssetBundle(m_AssetBundleName, out m_DownloadingError, false);
		if (bundle == null)
		{
			return m_DownloadingError == null;
		}
		m_Request = new AssetBundleRequest();
		m_Request.m_Asset = bundle.m_AssetBundle.LoadAsset(m_AssetName, m_Type);
		m_RequestFrame = Time.frameCount;
		return true;
	}

	public override bool IsDone()
	{
		if (m_Request == null && m_DownloadingError != null)
		{
			return true;
		}
		return m_Request != null && m_Request.isDone;
	}
}

public class AssetBundleLoadManifestOperation : AssetBundleLoadAssetOperationFull
{
	internal AssetBundleLoadManifestOperation(AssetBundleManager manager, string bundleName, string assetName) : base(manager, bundleName, assetName, typeof(AssetBundleManifest))
	{
	}
}
