/*
 * A row for one item that can be donated: icon, owned count, donation text, slider and completed
 * mark. Set copies another row's item, text, slider value and completed state into this one, so a
 * second view can mirror the first.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.AlvaTra.Scripts.UI.Messages
{
	public class StarbaseDonationItemPrefab : MonoBehaviour
	{
		public WebSprite imageSprite;
		public TextMeshProUGUI ownedQtyTxt;
		public TextMeshProUGUI donationQtyTxt;
		public AnimatedSlider donationSlider;
		public GameObject completedOb;
		public Button selectBtn;

		public Item DonationItem { get; set; }

		// how many more of the item the room's next upgrade still takes
		public int Donated { get; set; }

		public void SetItem(Item item)
		{
			DonationItem = item;
			// A null item is still stored, but the icon and owned count keep their old values.
			if (item == null)
			{
				return;
			}
			imageSprite.ImageRef = item.icon;
			ownedQtyTxt.text = Item.InventoryCount((int)item.id).ToString();
		}

		public void Set(StarbaseDonationItemPrefab source)
		{
			SetItem(source.DonationItem);
			donationQtyTxt.text = source.donationQtyTxt.text;
			Donated = source.Donated;
			donationSlider.SetValue(source.donationSlider.value);
			completedOb.SetActive(source.completedOb.activeSelf);
			ItemDisplay display = GetComponent<ItemDisplay>();
			if (display != null && source.DonationItem != null)
			{
				display.Set(source.DonationItem);
			}
		}
	}
}
