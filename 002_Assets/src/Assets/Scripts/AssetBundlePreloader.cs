/*
 * Downloads into the cache any requested asset bundles or dependencies that are not cached yet, as
 * a coroutine that reports progress to a loading bar, and later releases them. BeginPreload must
 * finish before EndPreload has anything to release, because loadedBundles carries the loaded
 * top-level names between the two.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AssetBundlePreloader
{		
	private List<string> loadedBundles = null;

	public AssetBundlePreloader ()
	{
	}

	/// <summary>
	/// Each name is remapped to its variant before the cache check. A name is queued only if it, or
	/// a dependency not checked before, is uncached. Dependencies are only tracked in loads, for
	/// progress.
	/// </summary>
	public IEnumerator BeginPreload(IList<string> assetBundleNames) {
		AssetBundleManager mgr = AssetBundleManager.instance;

		// bundles we need to wait on for completion to preload
		List<string> loads = new List<string>();

		HashSet<string> alreadySeenBundles = new HashSet<string>();

		// find the bundles we actually need to load, by filtering for the ones not already loaded
		List<string> bundlesToLoad = new List<string>(assetBundleNames.Count);
		for(int i = 0; i < assetBundleNames.Count; ++i) {
			bool shouldDownload = false;
			string assetBundleName = assetBundleNames[i];
			assetBundleName = mgr.RemapVariantName(assetBundleName);

			// this has dependencies, so check all of those too
			string[] deps = mgr.assetBundleManifest.GetAllDependencies(assetBundleName);

			// cached?
			Hash128 hash = mgr.GetHashForBundle(assetBundleName);
			string path = mgr.GetBaseDownloadURL() + assetBundleName;
			if(!Caching.IsVersionCached(path, hash)) {
				loads.Add(assetBundleName);
				shouldDownload = true;
			}

			for(int x = 0; x < deps.Length; ++x) {
				string dep = mgr.RemapVariantName(deps[x]);
				// Add returns false for a dependency already checked under an earlier name, so a
				// shared dependency is counted once.
				if(alreadySeenBundles.Add(dep)) {
					string depPath = mgr.GetBaseDownloadURL() + dep;
					Hash128 depHash = mgr.GetHashForBundle(dep);
					if(!Caching.IsVersionCached(depPath, depHash)) {
						loads.Add(dep);
						shouldDownload = true;
					}
				}
			}

			if(shouldDownload) {
				bundlesToLoad.Add(assetBundleName);
			}
		}

		// Everything is cached, so the coroutine exits without showing the loading bar and leaves
		// loadedBundles null.
		if(loads.Count == 0) {
			yield break;
		}

		// start loading them
		for(int i = 0; i < bundlesToLoad.Count; ++i) {
			mgr.LoadAssetBundle(bundlesToLoad[i], false);
		}

		LoadingBarPanel.StartTask("preload_bundles", "preload_bundles", true, true);
		int left = loads.Count;
		while(HasIncompleteOps(bundlesToLoad)) {
			// Progress is set before left is recounted, so the first frame shows 0. With 4 loads
			// and 1 left, it shows 0.75.
			LoadingBarPanel.SetTaskProgress("preload_bundles", 1.0f - left/(float)loads.Count);
			left = CountLeft(mgr, loads);
			yield return null;
		}
		loadedBundles = bundlesToLoad;
		LoadingBarPanel.EndTask("preload_bundles");
	}

	// o(n)...
	private bool HasIncompleteOps(List<string> bundleNames) {
		AssetBundleManager mgr = AssetBundleManager.instance;
		for(int i = 0; i < bundleNames.Count; ++i){
			string error;
			LoadedAssetBundle bundle = mgr.GetLoadedAssetBundle(bundleNames[i], out error, false);
			// A bundle with neither a loaded entry nor an error is still in flight. A failed load
			// counts as finished.
			if(bundle == null && error == null) {
				return true;
			}
		}
		return false;
	}

	private int CountLeft(AssetBundleManager mgr, List<string> bundleNames) {
		int count = 0;
		for(int i = 0; i < bundleNames.Count; ++i) {
			// This counts every entry of loads, dependencies included, that the manager does not
			// report as loaded.
			if(!mgr.IsAssetBundleLoaded(bundleNames[i])) {
				++count;
			}
		}
		return count;
	}

	// may not be safe to call this immediately after asset bundle loads... shows black sprites sometimes
	public void EndPreload() {
		// This makes calls before a preload has stored anything, or after an earlier EndPreload,
		// do nothing.
		if(loadedBundles == null) {
			return;
		}
		AssetBundleManager mgr = AssetBundleManager.instance;
		for(int i = 0; i < loadedBundles.Count; ++i) {
			if(loadedBundles[i] != null) {
				mgr.UnloadAssetBundleDelayed(loadedBundles[i]);
			}
		}
		loadedBundles = null;
	}
}
