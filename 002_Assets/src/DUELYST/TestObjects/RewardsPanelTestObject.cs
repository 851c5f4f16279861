/*
 * Gives automation tests the RewardsPanel's continue button, its story and success text, and its
 * reward items. The rewards are found in two steps: first the reward_list object under the panel,
 * then the item_display objects inside it, so items elsewhere on the panel are not counted.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;

namespace TrilleonAutomation
{
	public class RewardsPanelTestObject : MonoBehaviour
	{
		#region Components
		public static RewardsPanelTestObject steps
		{
			get
			{
				RewardsPanelTestObject component = AutomationMaster.StaticSelf.GetComponent<RewardsPanelTestObject>();
				if (component == null)
				{
					return AutomationMaster.StaticSelf.AddComponent<RewardsPanelTestObject>();
				}
				return component;
			}
		}

		public static RewardsPanel primary
		{
			get
			{
				return UIMgr.Instance.FindPanel<RewardsPanel>();
			}
		}
		#endregion

		#region Buttons
		public static Button button_continue
		{
			get
			{
				return primary.actionBtn;
			}
		}
		#endregion

		#region GUI
		public static TextMeshProUGUI gui_storyText
		{
			get
			{
				return primary.storyTxt;
			}
		}

		public static TextMeshProUGUI gui_successText
		{
			get
			{
				return primary.successTxt;
			}
		}
		#endregion

		#region List Items
		public static List<GameObject> objs_rewards
		{
			get
			{
				// Both lookups run again on each read, so the result follows the list as its items
				// change.
				GameObject list = Q.driver.FindIn(primary, By.Name, "reward_list", false);
				return Q.driver.FindAllIn(list, By.Name, "item_display", true);
			}
		}
		#endregion
	}
}
