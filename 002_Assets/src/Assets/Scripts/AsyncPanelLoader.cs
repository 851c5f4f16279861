/*
 * Loads UI panels on request: it starts the scene load named in the panel's definition, then polls
 * UIMgr each frame until the panel exists and has initialized. Scene loads are cached by scene
 * path in _bundleLoads and kept there. Panel loads are cached by type in _panelLoads and removed
 * when they finish. Callers receive an IPanelFuture and queue work with Then. LoadedPanelFuture
 * offers the same interface for a panel that is already at hand.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AsyncPanelLoader : SingletonMonoBehaviour<AsyncPanelLoader, CreateOnRequest>, IPanelLoader
{
  /// <summary>
  /// Bundle loads that are still running or have completed.
  /// </summary>
  private Dictionary<string, AssetBundleLoadOperation> _bundleLoads
    = new Dictionary<string, AssetBundleLoadOperation>();

  /// <summary>
  /// Panel loads that are still running or have completed. Completed loads are removed.
  /// </summary>
  private Dictionary<Type, PanelLoadOp> _panelLoads = new Dictionary<Type, PanelLoadOp>();

  /// <summary>
  /// True only while a load is in flight, because SetPanel removes finished loads through
  /// OnLoadComplete.
  /// </summary>
  public bool IsLoading(Type panelType)
  {
    return _panelLoads.ContainsKey(panelType);
  }

  public bool CanLoad(Type panelType)
  {
    return TelveVia.NavigationIndex.HasPanelDef(panelType);
  }

  public IPanelFuture LoadPanel(Type panelType)
  {
    // Repeated calls during a load return the same op. A call after it finishes creates a new op,
    // which reuses the cached scene load.
    return GetOrCreatePanelLoad(panelType);
  }

  public AssetBundleLoadOperation LoadSceneForPanel(Type panelType)
  {
    return GetOrCreateSceneLoad(panelType);
  }


	void OnEnable() {
    UIMgr.Instance.RegisterPanelLoader(this);
  }

  void OnDisable() {
    UIMgr.Instance.UnregisterPanelLoader(this);
  }

	/// <summary>
	/// Start loading a panel, or return an existing load operation.
	/// </summary>
	private PanelLoadOp GetOrCreatePanelLoad(Type panelType) {
		PanelLoadOp panelLoad = null;

    if (!_panelLoads.TryGetValue(panelType, out panelLoad)) {
      // The op loads nothing itself and only polls UIMgr, so the panel's scene must be requested
      // first.
      GetOrCreateSceneLoad(panelType);
      panelLoad = new PanelLoadOp(this, panelType);
      _panelLoads[panelType] = panelLoad;
			
      panelLoad.Start();
    }
		
    return panelLoad;
  }


	/// <summary>
	/// Starts loading the scene for a panel, or returns in-progress or completed load.
	/// </summary>
  private AssetBundleLoadOperation GetOrCreateSceneLoad(Type panelType) {
    TelveVia.PanelDef panelDef = TelveVia.NavigationIndex.GetPanelDef(panelType);
    AssetBundleLoadOperation sceneLoad = null;
    // Keyed by scene path, so two panel types defined in the same scene share one load.
    string sceneLoadKey = panelDef.path;

    if (!_bundleLoads.TryGetValue(sceneLoadKey, out sceneLoad)) {
			
      sceneLoad = panelDef.StartSceneLoad();
      _bundleLoads[sceneLoadKey] = sceneLoad;
      
    }
    return sceneLoad;
  }

  /// <summary>
  /// Example: "Assets/UI/Main.unity" gives fileStart 9, fileEnd 14 and Substring(10, 4), which is
  /// "Main". The path must contain ".unity" after its last slash, or the length goes negative.
  /// </summary>
  private static string FilenameFromPath(string path) {
    int fileStart = path.LastIndexOf("/");
    int fileEnd = path.LastIndexOf(".unity");
    return path.Substring(fileStart + 1, fileEnd - fileStart - 1);
  }

  private void OnLoadComplete(Type panelType) {
    _panelLoads.Remove(panelType);
  }

  private class PanelLoadOp : IPanelFuture {
    private readonly AsyncPanelLoader _parent;
    private readonly Type _panelType;

    private UIPanel _loadedPanel;
    private Action<UIPanel> _onPanelLoaded;

    internal PanelLoadOp(AsyncPanelLoader parent, Type panelType) {
      _parent = parent;
      _panelType = panelType;
    }

    public bool IsLoaded {
      get { return _loadedPanel != null; }
    }

    public void Then(Action<UIPanel> onReady) {
      if (onReady == null) {
        return;
      }

      // A loaded panel runs the callback at once on the caller's stack; otherwise the callback
      // waits for SetPanel.
      if (_loadedPanel != null) {
				//Do This immediately
        onReady(_loadedPanel);
      } else {
        _onPanelLoaded += onReady; 
      }
    }

    internal void Start() {
			//Start waiting for the panel to load
			_parent.StartCoroutine(WaitForPanel());
			
    }

    private IEnumerator WaitForPanel() {
      UIPanel panel = null;
      // The yield follows each lookup, so a panel that already exists is still handled a frame
      // later, after GetOrCreatePanelLoad has stored the op.
      while (panel == null) {
        panel = UIMgr.Instance.FindPanel(_panelType);
        yield return null;
      }

      if (panel.isInitialized) {
        SetPanel(panel);
      } else {
        panel.OnInitialized += SetPanel;
      }
    }

    private void SetPanel(UIPanel loadedPanel) {
      // Detaching is a no-op when SetPanel was called directly, and it stops a later
      // initialization from running SetPanel again.
      loadedPanel.OnInitialized -= SetPanel;
      _loadedPanel = loadedPanel;
      
      // Removed before the callbacks run, so a callback that asks IsLoading sees false.
      _parent.OnLoadComplete(_panelType);
      
      if (_onPanelLoaded != null) {
        _onPanelLoaded(_loadedPanel);
      }
    }
  }
}

internal class LoadedPanelFuture : IPanelFuture {
  private readonly UIPanel _panel;

  internal LoadedPanelFuture(UIPanel panel) {
    _panel = panel;
  }

  public bool IsLoaded {
    get { return true; }
  }

  public void Then(Action<UIPanel> onReady) {
    if (onReady != null) {
      onReady(_panel);
    }
  }
}
