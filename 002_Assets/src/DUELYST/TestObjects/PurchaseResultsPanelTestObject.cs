/*
 * Lets automation tests inspect the PurchaseResultsPanel: its reward items and reward image names,
 * the continue, fast-forward and crew selection buttons, and the tooltip. Accessors either read
 * fields of primary or search under the panel by object name through Q.driver, and both kinds run
 * again on every call. keyvals_rewards relies on GetPortraitNameFromReward to turn each reward
 * image into a name, and the crew helpers pair buttons_crewSelect with the crew_name text inside
 * each choice.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace TrilleonAutomation
{
	public class PurchaseResultsPanelTestObject : MonoBehaviour
	{
		#region Components
		public static PurchaseResultsPanelTestObject steps
		{
			get
			{
				PurchaseResultsPanelTestObject component = AutomationMaster.StaticSelf.GetComponent<PurchaseResultsPanelTestObject>();
				if (component == null)
				{
					return AutomationMaster.StaticSelf.AddComponent<PurchaseResultsPanelTestObject>();
				}
				return component;
			}
		}

		public static PurchaseResultsPanel primary
		{
			get
			{
				return UIMgr.Instance.FindPanel<PurchaseResultsPanel>();
			}
		}
		#endregion

		#region Reward List Items
		public static List<ItemDisplay> itemDisplay_reward_all
		{
			get
			{
				return primary.rewardList;
			}
		}

		public static List<KeyValuePair<string, bool>> keyvals_rewards //Key = Portrait Name, Value = isPortrait
		{
			get
			{
				// Each item_display found yields one pair. An item whose reward_image is missing
				// still gets a pair, with an empty name and false, because only the white texture
				// case is dropped.
				List<GameObject> portraitsAndMore = Q.driver.FindAllIn(primary, By.Name, "item_display", true);
				List<KeyValuePair<string, bool>> justPortraits = new List<KeyValuePair<string, bool>>();
				for (int index = 0; index < portraitsAndMore.Count; index++)
				{
					string image = GetPortraitNameFromReward(Q.driver.FindIn(portraitsAndMore[index], By.Name, "reward_image", true));
					bool isPortrait = image.StartsWith("cm_");
					if (image.ToLower() != "unitywhite") //Exclude White Squares
					{
						justPortraits.Add(new KeyValuePair<string, bool>(image, isPortrait));
					}
				}

				return justPortraits;
			}
		}

		public static string GetPortraitNameFromReward(GameObject reward)
		{
			if (reward != null && reward.GetComponent<Image>() != null)
			{
				string name = reward.GetComponent<Image>().mainTexture.name;

				// Example: a texture named cm_name_2 is cut at its last underscore to cm_name, so
				// every portrait of one general gives the same name; any other texture name is
				// returned whole.
				if (name.StartsWith("cm_") && name.Contains("_")) //Portraits are called "cm_" + general_name + "_" + which portrait
				{
					int index = name.LastIndexOf('_');
					return name.Substring(0, index);
				}
				else
				{
					return name;
				}
			}
			// Empty is returned when the object is missing or has no Image component.
			return string.Empty;
		}
		#endregion

		#region Buttons
		public static Button button_continue
		{
			get
			{
				return primary.continueBtn;
			}
		}

		public static GameObject obj_buttonContainer
		{
			get
			{
				return primary.displayPurchaseBtn.gameObject;
			}
		}

		public static Button button_fastForward
		{
			get
			{
				return primary.fastForward.button;
			}
		}

		public static List<GameObject> buttons_crewSelect
		{
			get
			{
				return Q.driver.FindAllIn(primary, By.Name, "crew_choice_", true);
			}
		}

		public static GameObject SelectCrewOption(string name)
		{
			List<GameObject> crew = buttons_crewSelect;
			for (int i = 0; i < crew.Count; i++)
			{
				GameObject x = Q.driver.FindIn(crew[i], By.Name, "crew_name", true);
				if (x == null)
				{
					continue;
				}
				// Matching is exact and case-sensitive. The first crew choice whose crew_name text
				// equals the argument wins, and null is returned when none matches.
				if (x.GetComponent<TextMeshProUGUI>().text == name)
				{
					return Q.driver.FindIn(crew[i], By.Name, "button_crew", true);
				}
			}
			return null;
		}

		public static GameObject SelectCrewOption(int index)
		{
			// Filters the panel's GetChildren result for objects named exactly button_crew, rather
			// than searching inside each crew_choice_ entry as the name-based overload does.
			List<GameObject> crewSelect = primary.gameObject.GetChildren().FindAll(x => x.name == "button_crew");
			return crewSelect.Any() ? crewSelect[index] : null;
		}

		public static string GetCrewName(GameObject crewSelection)
		{
			GameObject textObj = Q.driver.FindIn(crewSelection, By.Name, "crew_name", false);
			if (textObj != null && textObj.GetComponent<TextMeshProUGUI>() != null)
			{
				return textObj.GetComponent<TextMeshProUGUI>().text;
			}
			return string.Empty;
		}
		#endregion

		#region GUI
		public static GameObject object_tooltip
		{
			get
			{
				return primary.tooltipInfo.tooltip.gameObject;
			}
		}
		#endregion
	}
}
