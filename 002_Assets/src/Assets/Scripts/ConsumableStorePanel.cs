/*
 * A store panel on the store layer that fills its layout from the named layout and links to the
 * honor store, currency store and main storefront. Listeners added in OnEnter are removed in
 * OnExit, so entering again does not double them.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ConsumableStorePanel : UIPanel
{
	public string layoutName = "consumables";

	public Button storeCloseButton;
	public TextMeshProUGUI headerText;
	public Button honorBtn;
	public Button currencyBtn;
	public Button mainStoreBtn;
	public LayoutInsert storeLayout;
	public WebSprite tabSprite;

	public Vector2 gridSize;
	public int gutterSize;

	public TopHudBar topHudBar;

	public override UIMgr.LayerNames Layer
	{
		get { return UIMgr.LayerNames.Store; }
	}

	protected override void OnEnter()
	{
		base.OnEnter();
		topHudBar.Open(true);
		storeCloseButton.onClick.AddListener(Close);
		tabSprite.ImageRef = new ImageRef("store/storefront/consumables_tab");
		honorBtn.onClick.AddListener(() => UIMgr.Instance.GotoPanel(typeof(HonorStorePanel)));
		currencyBtn.onClick.AddListener(() => UIMgr.Instance.GotoPanel(typeof(CurrencyStorePanel)));
		mainStoreBtn.onClick.AddListener(() => UIMgr.Instance.GotoPanel(typeof(StoreFront)));

		TutorialStateMachineManager.Instance.FireEvent(new Dictionary<string, string>
		{
			{ "event", "enter_consumable_store" }
		});

		// ReOpen is handed to the layout as a callback, so the layout can rebuild the whole panel.
		storeLayout.Set(layoutName, gridSize, gutterSize, null, ReOpen);
		storeLayout.Open();
	}

	protected override void OnExit()
	{
		base.OnExit();
		topHudBar.Close();
		storeCloseButton.onClick.RemoveListener(Close);
		honorBtn.onClick.RemoveAllListeners();
		currencyBtn.onClick.RemoveAllListeners();
		mainStoreBtn.onClick.RemoveAllListeners();
		storeLayout.Close();
	}

	/// <summary>
	/// Closing and opening runs OnExit and then OnEnter, which clears and adds the listeners and
	/// loads the layout again.
	/// </summary>
	public void ReOpen()
	{
		Close();
		Open();
	}
}
