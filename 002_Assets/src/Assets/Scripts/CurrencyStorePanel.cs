/*
 * Currency store panel on the Store layer. OnEnter opens the top HUD bar and the layout named by
 * layoutName, and adds listeners for closing and for moving to the other store panels. OnExit
 * undoes each of these steps.
 */
using UnityEngine;
using UnityEngine.UI;

public class CurrencyStorePanel : UIPanel
{
	public string layoutName = "currency";

	public Button storeCloseButton;
	public Button honorBtn;
	public Button consumableBtn;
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

	public static void OpenCurrency()
	{
		UIMgr.Instance.GotoPanel(typeof(CurrencyStorePanel));
	}

	protected override void OnEnter()
	{
		base.OnEnter();
		topHudBar.Open(true);
		storeCloseButton.onClick.AddListener(Close);
		tabSprite.ImageRef = new ImageRef("store/storefront/currency_tab");
		honorBtn.onClick.AddListener(() => UIMgr.Instance.GotoPanel(typeof(HonorStorePanel)));
		consumableBtn.onClick.AddListener(() => UIMgr.Instance.GotoPanel(typeof(ConsumableStorePanel)));
		mainStoreBtn.onClick.AddListener(() => UIMgr.Instance.GotoPanel(typeof(StoreFront)));
		// ReOpen, handed to the layout here, closes this panel and then opens it again.
		storeLayout.Set(layoutName, gridSize, gutterSize, null, ReOpen);
		storeLayout.Open();
	}

	protected override void OnExit()
	{
		base.OnExit();
		topHudBar.Close();
		// Close was added as a method group, so RemoveListener can match it. The other buttons got
		// lambdas, which it could not match, so they are cleared with RemoveAllListeners.
		storeCloseButton.onClick.RemoveListener(Close);
		honorBtn.onClick.RemoveAllListeners();
		consumableBtn.onClick.RemoveAllListeners();
		mainStoreBtn.onClick.RemoveAllListeners();
		storeLayout.Close();
	}

	public void ReOpen()
	{
		Close();
		Open();
	}
}
