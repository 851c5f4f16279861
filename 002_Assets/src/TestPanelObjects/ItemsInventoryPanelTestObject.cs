/*
 * Gives tests the inventory panel's close button, its displayed item objects and the panel's item
 * data. Because primary is typed as UIPanel, items_all fetches the ItemsInventoryPanel component
 * from the panel's GameObject to read AllItems.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TrilleonAutomation
{
	public class ItemsInventoryPanelTestObject : MonoBehaviour
	{
		public static ItemsInventoryPanelTestObject steps
		{
			get
			{
				ItemsInventoryPanelTestObject itemsInventoryPanelTestObject = AutomationMaster.StaticSelf.GetComponent<ItemsInventoryPanelTestObject>();
				return (!(itemsInventoryPanelTestObject == null)) ? itemsInventoryPanelTestObject : AutomationMaster.StaticSelf.AddComponent<ItemsInventoryPanelTestObject>();
			}
		}

		public static UIPanel primary
		{
			get
			{
				return UIMgr.Instance.FindPanel<ItemsInventoryPanel>();
			}
		}

		public static Button button_close
		{
			get
			{
				return ItemsInventoryPanelTestObject.primary.EscapeButton;
			}
		}

		public static List<GameObject> objs_inventoryItems
		{
			get
			{
				// Returns item objects present in the panel when read, while items_all reads the
				// panel's data list.
				return Q.driver.FindAllIn(ItemsInventoryPanelTestObject.primary, By.Name, "item_display(Clone)", true);
			}
		}

		public static List<Item> items_all
		{
			get
			{
				return ItemsInventoryPanelTestObject.primary.gameObject.GetComponent<ItemsInventoryPanel>().AllItems;
			}
		}
	}
}
