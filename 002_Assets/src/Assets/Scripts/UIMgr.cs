/*
 * Keeps every registered UI panel, the open panels in opening order, and the loaders for panels
 * not yet in memory. Panels open and close through Enter and Exit, which apply the layer rules:
 * opening into a layer from Panel to ItemInfoPopup closes the others there, and an open Fullscreen
 * or Store panel hides open panels on lower layers. RefreshCover then recomputes hiding and world
 * cover, and events report changes to cover and to the UI lock.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIMgr : SingletonMonoBehaviour<UIMgr, CreateOnRequest>
{
	// Bottom to top: a panel draws over the panels of the layers before its own.
	public enum LayerNames
	{
		GalaxyMap,
		HudHideable,
		Hud,
		HudPanel,
		Panel,
		Fullscreen,
		Store,
		Popup,
		PopupInner,
		ItemInfoPopup,
		Confirmations,
		TutorialMask,
		TutorialTooltip,
		TutorialReset,
		Error
	}

	/// <summary>
	/// Open panels in opening order; TopPanel relies on the latest opened being last.
	/// </summary>
	readonly List<UIPanel> mPanels = new List<UIPanel>();
	readonly List<UIPanel> mOpen = new List<UIPanel>();
	readonly List<IPanelLoader> mLoaders = new List<IPanelLoader>();
	/// <summary>
	/// Panel types whose load is in progress through this manager; while any is listed,
	/// IsAnyUILocked is true.
	/// </summary>
	readonly List<Type> mLoading = new List<Type>();
	bool mLocked;
	bool mCovering;

	public event Action<bool> OnUILockedChanged;
	public event Action<bool> OnCoveredChanged;

	public static UIMgr Instance
	{
		get { return instance; }
	}

	public bool IsUILocked
	{
		get { return mLocked; }
		set
		{
			// Returning early on no change means the event fires only when the lock really flips.
			if (mLocked == value)
			{
				return;
			}
			mLocked = value;
			if (OnUILockedChanged != null)
			{
				OnUILockedChanged(value);
			}
		}
	}

	public bool IsAnyUILocked
	{
		get { return mLocked || mLoading.Count > 0; }
	}

	public bool isCoveringWorld
	{
		get { return mCovering; }
	}

	// Locks without the loading panel; setting IsUILocked to false unlocks it.
	public void LockUIQuiet()
	{
		mLocked = true;
	}

	public void RegisterPanelLoader(IPanelLoader loader)
	{
		if (!mLoaders.Contains(loader))
		{
			mLoaders.Add(loader);
		}
	}

	public void UnregisterPanelLoader(IPanelLoader loader)
	{
		mLoaders.Remove(loader);
	}

	internal void Register(UIPanel panel)
	{
		if (!mPanels.Contains(panel))
		{
			mPanels.Add(panel);
		}
	}

	internal void Unregister(UIPanel panel)
	{
		mPanels.Remove(panel);
		if (mOpen.Remove(panel))
		{
			RefreshCover();
		}
	}

	public T FindPanel<T>() where T : UIPanel
	{
		return (T)FindPanel(typeof(T));
	}

	public UIPanel FindPanel(Type panelType)
	{
		// An exact type match wins; otherwise the first registered panel that is a subclass of the
		// type is returned. Destroyed panels still in the list compare equal to null and are
		// skipped.
		UIPanel assignable = null;
		foreach (UIPanel panel in mPanels)
		{
			if (panel == null)
			{
				continue;
			}
			if (panel.GetType() == panelType)
			{
				return panel;
			}
			if (assignable == null && panelType.IsInstanceOfType(panel))
			{
				assignable = panel;
			}
		}
		return assignable;
	}

	public UIPanel FindPanelByName(string panelName)
	{
		foreach (UIPanel panel in mPanels)
		{
			if (panel != null && string.Equals(panel.GetType().Name, panelName, StringComparison.OrdinalIgnoreCase))
			{
				return panel;
			}
		}
		return null;
	}

	public bool IsPanelOpen<T>() where T : UIPanel
	{
		T panel = FindPanel<T>();
		// Entered rather than Shown, so a panel hidden under a covering layer still counts as
		// open.
		return panel != null && panel.Entered;
	}

	public bool CanGotoPanel<T>() where T : UIPanel
	{
		return FindPanel(typeof(T)) != null || FindLoader(typeof(T)) != null;
	}

	public bool IsPanelLoadingOrLoaded(Type panelType)
	{
		if (FindPanel(panelType) != null || mLoading.Contains(panelType))
		{
			return true;
		}
		foreach (IPanelLoader loader in mLoaders)
		{
			if (loader.IsLoading(panelType))
			{
				return true;
			}
		}
		return false;
	}

	public IPanelFuture LoadPanel(Type panelType)
	{
		UIPanel loaded = FindPanel(panelType);
		if (loaded != null)
		{
			return new PanelFuture(loaded);
		}
		IPanelLoader loader = FindLoader(panelType);
		if (loader == null)
		{
			Debug.LogError("No panel loader can load " + panelType.Name);
			return null;
		}
		IPanelFuture future = loader.LoadPanel(panelType);
		// A future that is already loaded is not tracked; otherwise a type is tracked once, even
		// when requested again before it arrives, and leaves the list when the future calls back.
		if (!future.IsLoaded && !mLoading.Contains(panelType))
		{
			mLoading.Add(panelType);
			future.Then(panel => mLoading.Remove(panelType));
		}
		return future;
	}

	public IPanelFuture GotoPanel(Type panelType)
	{
		IPanelFuture future = LoadPanel(panelType);
		if (future != null)
		{
			future.Then(panel => panel.Open());
		}
		return future;
	}

	public IPanelFuture EnsurePanel<T>(Action<T> onReady) where T : UIPanel
	{
		IPanelFuture future = LoadPanel(typeof(T));
		if (future != null && onReady != null)
		{
			future.Then(panel => onReady((T)panel));
		}
		return future;
	}

	public void TogglePanel(Type panelType)
	{
		UIPanel panel = FindPanel(panelType);
		if (panel != null && panel.Entered)
		{
			panel.Close();
		}
		else
		{
			GotoPanel(panelType);
		}
	}

	public void ClosePanel<T>() where T : UIPanel
	{
		T panel = FindPanel<T>();
		if (panel != null)
		{
			panel.Close();
		}
	}

	public void CloseLayer(LayerNames layer)
	{
		PruneDestroyed();
		foreach (UIPanel panel in mOpen.ToArray())
		{
			if (panel.Layer == layer)
			{
				panel.Close();
			}
		}
	}

	public void CloseTopLayer()
	{
		UIPanel top = TopPanel(LayerNames.Panel);
		if (top != null)
		{
			CloseLayer(top.Layer);
		}
	}

	public void ReturnToHUD()
	{
		// Closes the six layers from Panel to ItemInfoPopup, leaving Confirmations and the
		// tutorial and error layers open, then reopens every registered Hud panel.
		for (LayerNames layer = LayerNames.Panel; layer <= LayerNames.ItemInfoPopup; layer++)
		{
			CloseLayer(layer);
		}
		foreach (UIPanel panel in mPanels.ToArray())
		{
			if (panel != null && panel.Layer == LayerNames.Hud)
			{
				panel.Open();
			}
		}
	}

	public bool IsPanelHighestShown(UIPanel panel)
	{
		return panel != null && panel.Shown && TopPanel(LayerNames.GalaxyMap) == panel;
	}

	public bool IsWorldBlocked()
	{
		PruneDestroyed();
		if (mCovering || mLocked)
		{
			return true;
		}
		foreach (UIPanel panel in mOpen)
		{
			LayerNames layer = panel.Layer;
			// Panel through Confirmations, plus Error, block the world; the tutorial layers and
			// the layers below Panel do not.
			if (layer >= LayerNames.Panel && (layer <= LayerNames.Confirmations || layer == LayerNames.Error))
			{
				return true;
			}
		}
		return false;
	}

	public void OnEscapeKeyPressed()
	{
		// Only the explicit lock stops escape; a panel that is still loading does not.
		if (mLocked)
		{
			return;
		}
		UIPanel top = TopPanel(LayerNames.GalaxyMap);
		if (top != null)
		{
			top.OnEscapePressed();
		}
	}

	internal void Enter(UIPanel panel)
	{
		if (panel == null || panel.Entered)
		{
			return;
		}
		// The other open panels of an exclusive layer are closed before this one joins it.
		if (IsExclusive(panel.Layer))
		{
			CloseLayer(panel.Layer);
		}
		mOpen.Remove(panel);
		mOpen.Add(panel);
		// Hidden is set while the panel is not yet entered, which records it without events, so
		// entering turns the canvas on and raises Activate only when nothing covers it.
		panel.ApplyHidden(IsCovered(panel.Layer));
		panel.ApplyEntered(true);
		RefreshCover();
	}

	internal void Exit(UIPanel panel)
	{
		if (panel == null || !panel.Entered)
		{
			return;
		}
		mOpen.Remove(panel);
		panel.ApplyEntered(false);
		RefreshCover();
		// OnExited is raised last, after hiding and cover have been recomputed for the panels left
		// open.
		panel.NotifyExited();
	}

	IPanelLoader FindLoader(Type panelType)
	{
		// the panel scenes' loader is made on request: at the first load, and again after a restart destroyed it
		AsyncPanelLoader.EnsureExists();
		foreach (IPanelLoader loader in mLoaders)
		{
			if (loader.CanLoad(panelType))
			{
				return loader;
			}
		}
		return null;
	}

	// The open panel drawn on top, from the given layer up: the highest layer, the latest opened within it.
	UIPanel TopPanel(LayerNames lowest)
	{
		PruneDestroyed();
		UIPanel top = null;
		foreach (UIPanel panel in mOpen)
		{
			if (panel.Layer >= lowest && (top == null || panel.Layer >= top.Layer))
			{
				top = panel;
			}
		}
		return top;
	}

	static bool IsExclusive(LayerNames layer)
	{
		return layer >= LayerNames.Panel && layer <= LayerNames.ItemInfoPopup;
	}

	static bool IsCovering(LayerNames layer)
	{
		return layer == LayerNames.Fullscreen || layer == LayerNames.Store;
	}

	bool IsCovered(LayerNames layer)
	{
		foreach (UIPanel panel in mOpen)
		{
			// Strictly higher: a Store panel hides a Fullscreen one, but two Fullscreen panels do
			// not hide each other, and popups stay above the Store.
			if (IsCovering(panel.Layer) && panel.Layer > layer)
			{
				return true;
			}
		}
		return false;
	}

	// A panel destroyed while open (its scene unloaded) no longer counts as open.
	void PruneDestroyed()
	{
		mOpen.RemoveAll(panel => panel == null);
	}

	void RefreshCover()
	{
		PruneDestroyed();
		bool covering = false;
		// Iterates a copy because hiding and showing raise callbacks that may open or close
		// panels.
		foreach (UIPanel panel in mOpen.ToArray())
		{
			panel.ApplyHidden(IsCovered(panel.Layer));
			// BlockWorld lets a panel on any layer count as covering without hiding the panels
			// below it.
			covering |= IsCovering(panel.Layer) || panel.BlockWorld;
		}
		if (covering != mCovering)
		{
			mCovering = covering;
			if (OnCoveredChanged != null)
			{
				OnCoveredChanged(covering);
			}
		}
	}

	public static void UnlockUIOnResponse(NetMsg.Response response)
	{
		Instance.IsUILocked = false;
	}

	/// <summary>
	/// A future for a panel already loaded: IsLoaded is always true and each callback runs at once.
	/// </summary>
	sealed class PanelFuture : IPanelFuture
	{
		readonly UIPanel mPanel;

		public PanelFuture(UIPanel panel)
		{
			mPanel = panel;
		}

		public bool IsLoaded
		{
			get { return true; }
		}

		public void Then(Action<UIPanel> onReady)
		{
			if (onReady != null)
			{
				onReady(mPanel);
			}
		}
	}
}
