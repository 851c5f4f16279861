/*
 * Exposes parts of the item info popup to tests through name lookups rooted at the popup. The ship
 * stats and battle action getters search inside obj_shipInfo, so they depend on a "ship" object
 * being found first. primary is typed as the base UIPanel although it finds an ItemInfoPopup.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TrilleonAutomation
{
	public class ItemInfoPopupTestObject : MonoBehaviour
	{
		/// <summary>
		/// Reuses the component on AutomationMaster.StaticSelf, adding one only when none exists.
		/// </summary>
		public static ItemInfoPopupTestObject steps
		{
			get
			{
				ItemInfoPopupTestObject itemInfoPopupTestObject = AutomationMaster.StaticSelf.GetComponent<ItemInfoPopupTestObject>();
				return (!(itemInfoPopupTestObject == null)) ? itemInfoPopupTestObject : AutomationMaster.StaticSelf.AddComponent<ItemInfoPopupTestObject>();
			}
		}

		public static UIPanel primary
		{
			get
			{
				return UIMgr.Instance.FindPanel<ItemInfoPopup>();
			}
		}

		public static GameObject obj_itemInfo
		{
			get
			{
				return Q.driver.FindIn(ItemInfoPopupTestObject.primary, By.Name, "item", false);
			}
		}

		public static GameObject obj_shipInfo
		{
			get
			{
				return Q.driver.FindIn(ItemInfoPopupTestObject.primary, By.Name, "ship", false);
			}
		}

		public static GameObject obj_shipAdvancedStats
		{
			get
			{
				return Q.driver.FindIn(ItemInfoPopupTestObject.obj_shipInfo, By.Name, "advanced_stats", false);
			}
		}

		public static List<GameObject> objs_shipBattleActions
		{
			get
			{
				return Q.driver.FindAllIn(ItemInfoPopupTestObject.obj_shipInfo, By.Name, "battle_action_display", true);
			}
		}

		public static GameObject button_dismiss
		{
			get
			{
				// The dismiss control is the object named invisibleButton, returned as a
				// GameObject rather than a Button.
				return Q.driver.FindIn(ItemInfoPopupTestObject.primary, By.Name, "invisibleButton", false);
			}
		}
	}
}
