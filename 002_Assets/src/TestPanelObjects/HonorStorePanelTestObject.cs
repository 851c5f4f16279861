/*
 * Lets tests reach the honor store panel and find the purchase button for an offer by its title
 * and, optionally, its honor price. GetPurchaseButtonForHonorItem joins the primary and secondary
 * offer lists and walks them in that order, returning the first matching button or null.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TrilleonAutomation
{
	public class HonorStorePanelTestObject : MonoBehaviour
	{
		public static HonorStorePanelTestObject steps
		{
			get
			{
				HonorStorePanelTestObject honorStorePanelTestObject = AutomationMaster.StaticSelf.GetComponent<HonorStorePanelTestObject>();
				return (!(honorStorePanelTestObject == null)) ? honorStorePanelTestObject : AutomationMaster.StaticSelf.AddComponent<HonorStorePanelTestObject>();
			}
		}

		public static HonorStorePanel primary
		{
			get
			{
				return UIMgr.Instance.FindPanel<HonorStorePanel>();
			}
		}

		public static Button button_close
		{
			get
			{
				return HonorStorePanelTestObject.primary.storeCloseButton;
			}
		}

		public static List<GameObject> objs_primaryPurchases
		{
			get
			{
				return Q.driver.FindAllIn(HonorStorePanelTestObject.primary, By.Name, "honor_primary_1x1(Clone)", true);
			}
		}

		public static List<GameObject> objs_secondaryPurchases
		{
			get
			{
				return Q.driver.FindAllIn(HonorStorePanelTestObject.primary, By.Name, "honor_secondary_1x1(Clone)", true);
			}
		}

		/// <summary>
		/// Matching is exact or via ContainsOrEquals depending on providedNameMustBeExactMatch. A
		/// cost of 0 returns the first title match's primary_button without checking price; any
		/// other cost also requires the button's txt_action text to read "&lt;cost&gt; Honor", e.g.
		/// 250 must read "250 Honor", and offers with another price are skipped so later offers
		/// with the same title are still tried.
		/// </summary>
		public static GameObject GetPurchaseButtonForHonorItem(string itemNameEqualsOrContains, bool providedNameMustBeExactMatch, int honorCostIfItemOffersDifferentNumberOfIdenticalItems)
		{
			List<GameObject> list = HonorStorePanelTestObject.objs_primaryPurchases;
			// Primary offers come first, so when titles repeat a primary offer is returned before
			// a secondary one.
			list.AddRange(HonorStorePanelTestObject.objs_secondaryPurchases);
			for (int i = 0; i < list.Count; i++)
			{
				GameObject gameObject = Q.driver.FindIn(list[i], By.Name, "title_text", false);
				if (gameObject != null && gameObject.GetComponent<TextMeshProUGUI>() != null)
				{
					string text = gameObject.GetComponent<TextMeshProUGUI>().text;
					// Offers with a missing or empty title are skipped.
					if (!string.IsNullOrEmpty(text))
					{
						if ((providedNameMustBeExactMatch && text == itemNameEqualsOrContains) || (!providedNameMustBeExactMatch && text.ContainsOrEquals(itemNameEqualsOrContains)))
						{
							GameObject gameObject2 = Q.driver.FindIn(list[i], By.Name, "primary_button", false);
							if (honorCostIfItemOffersDifferentNumberOfIdenticalItems == 0)
							{
								return gameObject2;
							}
							GameObject gameObject3 = Q.driver.FindIn(gameObject2, By.Name, "txt_action", false);
							if (gameObject3 != null && gameObject3.GetComponent<TextMeshProUGUI>() != null && gameObject3.GetComponent<TextMeshProUGUI>().text == string.Format("{0} Honor", honorCostIfItemOffersDifferentNumberOfIdenticalItems.ToString()))
							{
								return gameObject2;
							}
						}
					}
				}
			}
			return null;
		}
	}
}
