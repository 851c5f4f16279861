/*
 * Gives automation tests access to the PvP divisions screen: the rank tabs, back and close
 * buttons, the opponent and leaderboard buttons for each division, rank text, rewards and
 * leaderboard rows. Division members go through the private divisions list, which is rebuilt on
 * every access. The first entry is used as the commander division, index 1 as captain and the last
 * entry as admiral, so their meaning depends on the order the search returns. Leaderboard helpers
 * take a row from objs_leaderboardRankedPlayers and search inside it by child name.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;

namespace TrilleonAutomation
{
	public class PvpDivisionsPanelTestObject : MonoBehaviour
	{
		#region Components
		public static PvpDivisionsPanelTestObject steps
		{
			get
			{
				PvpDivisionsPanelTestObject component = AutomationMaster.StaticSelf.GetComponent<PvpDivisionsPanelTestObject>();
				if (component == null)
				{
					return AutomationMaster.StaticSelf.AddComponent<PvpDivisionsPanelTestObject>();
				}
				return component;
			}
		}

		public static PvpDivisionsPanel primary
		{
			get
			{
				return UIMgr.Instance.FindPanel<PvpDivisionsPanel>();
			}
		}
		#endregion

		#region Tabs
		public static GameObject button_topRank
		{
			get
			{
				return Q.driver.FindIn(primary, By.Name, "tab_Top_Rank", true);
			}
		}

		public static GameObject button_yourRank
		{
			get
			{
				return Q.driver.FindIn(primary, By.Name, "tab_YourRank", true);
			}
		}
		#endregion

		#region Divisions
		public static List<TextMeshProUGUI> guis_divisionRequirementsDescription
		{
			get
			{
				return Q.driver.FindAllIn(primary, By.Name, "division_desc_txt", true).ToComponenentList<TextMeshProUGUI>();
			}
		}
		#endregion

		#region 'steps' Buttons
		public static Button button_back
		{
			get
			{
				return primary.backBtn;
			}
		}

		public static Button button_close
		{
			get
			{
				return primary.btnClose;
			}
		}

		public static Button button_commanderDivision
		{
			get
			{
				return divisions.First().opponentsButton;
			}
		}

		public static Button button_captainDivision
		{
			get
			{
				// Index 1 is read without a count check, so at least two divisions must be
				// present. button_leaderboards_captainDivision returns null in that case instead.
				return divisions[1].opponentsButton;
			}
		}

		public static Button button_admiralDivision
		{
			get
			{
				// The last entry is the admiral division only when three divisions exist. With
				// two, this returns the same division as the captain accessor.
				return divisions.Last().opponentsButton;
			}
		}
		#endregion

		#region Extraneous Buttons
		public static Button button_leaderboards_commanderDivision
		{
			get
			{
				return divisions.First().leaderboardButton;
			}
		}

		public static Button button_leaderboards_captainDivision
		{
			get
			{
				if (divisions.Count >= 2)
				{
					return divisions[1].leaderboardButton;
				}
				else
				{
					return null;
				}
			}
		}

		public static Button button_leaderboards_admiralDivision
		{
			get
			{
				// Needs exactly three divisions. With two, this gives null, although
				// button_admiralDivision would return the second division's opponents button.
				if (divisions.Count == 3)
				{
					return divisions.Last().leaderboardButton;
				}
				else
				{
					return null;
				}
			}
		}
		#endregion

		#region GUI
		public static TextMeshProUGUI gui_commanderDivision
		{
			get
			{
				return divisions.First().rankText;
			}
		}

		public static TextMeshProUGUI gui_captainDivision
		{
			get
			{
				return divisions[1].rankText;
			}
		}

		public static TextMeshProUGUI gui_admiralDivision
		{
			get
			{
				return divisions.Last().rankText;
			}
		}
		#endregion

		#region Reward
		public static GameObject obj_reward_commanderDivision
		{
			get
			{
				return divisions.First().reward.gameObject;
			}
		}

		public static GameObject obj_reward_captainDivision
		{
			get
			{
				return divisions[1].reward.gameObject;
			}
		}

		public static GameObject obj_reward_admiralDivision
		{
			get
			{
				return divisions.Last().reward.gameObject;
			}
		}

		public static List<PvpRewardListItem> list_possibleRewardsAtListedRanks
		{
			get
			{
				return Q.driver.FindAllIn(primary, By.Name, "pvp_ranked_rewards(Clone)", true).ToComponenentList<PvpRewardListItem>();
			}
		}
		#endregion

		#region Helpers
		static List<PvpDivisionItem> divisions
		{
			get
			{
				// The search repeats on each read. Several accessors used in a row each walk the
				// panel again and can see different results if the panel changes between reads.
				List<GameObject> allDivisions = Q.driver.FindAllIn(primary, By.Name, "division_obj", true);
				List<PvpDivisionItem> returnThis = new List<PvpDivisionItem>();
				for (int i = 0; i < allDivisions.Count; i++)
				{
					PvpDivisionItem encaps = allDivisions[i].GetComponent<PvpDivisionItem>();
					// Objects named division_obj that have no PvpDivisionItem are skipped, so the
					// indices used above count only real division items.
					if (encaps != null)
					{
						returnThis.Add(encaps);
					}
				}
				return returnThis;
			}
		}
		#endregion

		#region Leaderboard: Rankings
		public static List<GameObject> objs_leaderboardRankedPlayers
		{
			get
			{
				return Q.driver.FindAllIn(primary, By.Name, "leaderboard_list_item(Clone)", true);
			}
		}

		public static string GetPlayerName(GameObject leaderboardRankedPlayer)
		{
			GameObject textObj = Q.driver.FindIn(leaderboardRankedPlayer, By.Name, "player_name", true);
			if (textObj != null && textObj.GetComponent<TextMeshProUGUI>() != null)
			{
				return textObj.GetComponent<TextMeshProUGUI>().text;
			}
			return string.Empty;
		}

		public static string GetPlayerAvatarImageName(GameObject leaderboardRankedPlayer)
		{
			GameObject imgObj = Q.driver.FindIn(leaderboardRankedPlayer, By.Name, "portrait", true);
			if (imgObj != null && imgObj.GetComponent<Image>() != null)
			{
				// Yields the sprite's name, or empty when the portrait has no Image or no sprite
				// assigned.
				return imgObj.GetComponent<Image>().sprite != null ? imgObj.GetComponent<Image>().sprite.name : string.Empty;
			}
			return string.Empty;
		}

		public static GameObject GetPlayerShipInfoButton(GameObject leaderboardRankedPlayer)
		{
			return Q.driver.FindIn(leaderboardRankedPlayer, By.Name, "info_btn", true);
		}
		#endregion
	}
}
