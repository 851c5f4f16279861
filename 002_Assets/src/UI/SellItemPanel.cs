/*
 * Popup-layer panel whose inspector-assigned fields cover quantity controls, price, amounts and
 * the item's icon, name and description. Start wires the close button, when one is assigned, to
 * close the panel.
 */
#pragma warning disable 649
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SellItemPanel : UIPanel
{
	public Button closeBtn;

	public Button decreaseBtn;
	public Button increaseBtn;
	public Button maxBtn;
	public Button sellBtn;

	public Image currencyIcon;

	public TextMeshProUGUI priceAmount;

	public TextMeshProUGUI currentAmount;
	public TextMeshProUGUI totalAmount;

	public WebSprite itemIcon;
	public Image itemBg;
	public TextMeshProUGUI itemName;
	public TextMeshProUGUI itemDescription;
	public TextMeshProUGUI itemTotalAmount;

	public override UIMgr.LayerNames Layer
	{
		get
		{
			return UIMgr.LayerNames.Popup;
		}
	}

	private void Start ()
	{
		if (closeBtn != null)
		{
			closeBtn.onClick.AddListener(() => this.Close());
		}
	}
	
	private void Update ()
	{
	}
}
