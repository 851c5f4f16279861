/*
 * Opens a store layout in a panel on the Store layer and keeps a consumables badge count in step
 * with the account's granted entitlements. OpenLayout is the entry point. It gets the panel,
 * closes it if it is showing, stores the layout name and close callback, then opens it, which runs
 * OnEnter to wire the tab buttons and build the layout. OnExit removes those listeners so the next
 * OnEnter does not stack duplicates.
 */
using DG.Tweening;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HonorStorePanel : UIPanel {
	public string layoutName = "honor";

	public Button storeCloseButton;
	public TextMeshProUGUI headerText;
	public Button consumableBtn;
	public Button currencyBtn;
	public Button mainStoreBtn;
	public LayoutInsert storeLayout;
	public WebSprite tabSprite;

	public NotificationIcon consumableNotification;

	public Vector2 gridSize;
	public int gutterSize;

	public TopHudBar topHudBar;

	System.Action _onClose = null;

	public override UIMgr.LayerNames Layer {
		get { return UIMgr.LayerNames.Store; }
	}

	void Start() {
		// Subscribed for the panel's lifetime and removed in OnDestroy; the direct call sets the
		// badge before any update event arrives.
		Account.Instance.entitlements.OnEntitlementsUpdated += OnEntitlementsUpdated;
		OnEntitlementsUpdated();
	}

	protected override void OnDestroy() {
		base.OnDestroy();
		Account.Instance.entitlements.OnEntitlementsUpdated -= OnEntitlementsUpdated;
	}

	public static void OpenLayout(string layout, System.Action onClose = null) {
		UIMgr.Instance.EnsurePanel<HonorStorePanel>((panel) => {
			// Closing first runs OnExit, so listeners from the earlier open are removed before
			// Open adds them again.
			if (panel.isActiveAndEnabled) {
				panel.Close();
			}
			panel.layoutName = layout;
			panel._onClose = onClose;
			panel.Open();
		});
	}

	protected override void OnEnter() {
		Debug.Log("Enter honor hal");
		base.OnEnter();
		topHudBar.Open(true);
		storeCloseButton.onClick.AddListener(OnClose);
		tabSprite.ImageRef = new ImageRef("store/storefront/honor_tab");
		currencyBtn.onClick.AddListener(() => {
			UIMgr.Instance.GotoPanel(typeof(CurrencyStorePanel));
		});
		consumableBtn.onClick.AddListener(() => {
			UIMgr.Instance.GotoPanel(typeof(ConsumableStorePanel));
		});
		mainStoreBtn.onClick.AddListener(() => {
			UIMgr.Instance.GotoPanel(typeof(StoreFront));
		});

		TutorialStateMachineManager.Instance.FireEvent(new Dictionary<string, string> {
			{ "event", "enter_honor_hall" }
		});

		// ReOpen is handed to the layout so it can rebuild this panel through OpenLayout with the
		// same layout name and close callback.
		storeLayout.Set(layoutName, gridSize, gutterSize, null, ReOpen);
		storeLayout.Open();
	}

	public void ReOpen() {
		OpenLayout(layoutName, _onClose);
	}

	protected override void OnExit() {
		base.OnExit();
		topHudBar.Close();
		storeCloseButton.onClick.RemoveAllListeners();
		mainStoreBtn.onClick.RemoveAllListeners();
		consumableBtn.onClick.RemoveAllListeners();
		currencyBtn.onClick.RemoveAllListeners();
		storeLayout.Close();
	}

	void OnClose() {
		Close();
		if (_onClose != null) {
			// The field is cleared before the callback runs, so each stored callback fires at most
			// once even if it reopens the panel.
			System.Action cb = _onClose;
			_onClose = null;
			cb();
		}
	}

	void OnEntitlementsUpdated() {
		var count = 0;
		var grantedProducts = Account.Instance.entitlements.GetGranted();
		foreach (var product in grantedProducts) {
			// Only ids containing both substrings count; e.g.
			// "x_gift_direct_game_item_consumables_y" counts, "gift_direct_game_item_crew" does
			// not.
			if (product.Contains("gift_direct_game_item") && product.Contains("_consumables_")) {
				count++;
			}
		}
		if (consumableNotification != null) {
			consumableNotification.SetCount(count);
		}
	}
}
