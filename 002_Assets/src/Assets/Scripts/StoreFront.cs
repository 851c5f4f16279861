/*
 * Store panel that shows a named layout of items with a matching tab image, plus buttons leading
 * to the honor, consumable and currency stores. OpenLayout is the way in: it sets the layout and
 * an optional close callback, then opens the panel. OnEnter wires the buttons and opens
 * storeLayout, and OnExit undoes both.
 */
using UnityEngine;
using UnityEngine.UI;

public class StoreFront : UIPanel
{
	public string layoutName = "main";

	public Button storeCloseButton;
	public Button honorBtn;
	public Button consumableBtn;
	public Button currencyBtn;
	public LayoutInsert storeLayout;
	public WebSprite tabSprite;

	public Vector2 gridSize;
	public int gutterSize;

	public TopHudBar topHudBar;

	System.Action _onClose;

	public override UIMgr.LayerNames Layer
	{
		get { return UIMgr.LayerNames.Store; }
	}

	public static void OpenLayout(string layout, System.Action onClose = null)
	{
		UIMgr.Instance.EnsurePanel<StoreFront>(panel =>
		{
			// The panel is closed before its fields change and then opened again, which is also
			// how ReOpen rebuilds it.
			panel.Close();
			panel.layoutName = layout;
			panel._onClose = onClose;
			panel.Open();
		});
	}

	protected override void OnEnter()
	{
		base.OnEnter();
		topHudBar.Open(true);
		storeCloseButton.onClick.AddListener(OnClose);
		// The default layout "main" gives "store/storefront/main_tab".
		tabSprite.ImageRef = new ImageRef("store/storefront/" + layoutName + "_tab");
		honorBtn.onClick.AddListener(() => UIMgr.Instance.GotoPanel(typeof(HonorStorePanel)));
		consumableBtn.onClick.AddListener(() => UIMgr.Instance.GotoPanel(typeof(ConsumableStorePanel)));
		currencyBtn.onClick.AddListener(() => UIMgr.Instance.GotoPanel(typeof(CurrencyStorePanel)));
		storeLayout.Set(layoutName, gridSize, gutterSize, null, ReOpen);
		storeLayout.Open();
	}

	protected override void OnExit()
	{
		base.OnExit();
		topHudBar.Close();
		storeCloseButton.onClick.RemoveListener(OnClose);
		honorBtn.onClick.RemoveAllListeners();
		consumableBtn.onClick.RemoveAllListeners();
		currencyBtn.onClick.RemoveAllListeners();
		storeLayout.Close();
	}

	public void ReOpen()
	{
		OpenLayout(layoutName, _onClose);
	}

	void OnClose()
	{
		// The callback is taken and cleared before Close, so it runs only once, after the panel
		// has closed.
		System.Action onClose = _onClose;
		_onClose = null;
		Close();
		if (onClose != null)
		{
			onClose();
		}
	}
}
