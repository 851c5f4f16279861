/*
 * Exposes the arena match panel's player info, opponent purchase buttons, navigation buttons and
 * ticket count to tests, resolving the panel through FindPanel on every read. Most getters follow
 * fields of the panel's playerInfo and topHUDBar objects, while battle actions and opponent
 * buttons are found by name. Like the battle stations object, it has no steps property.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TrilleonAutomation
{
	public class PVPMatchPanelTestObject : MonoBehaviour
	{
		public static PVPMatchPanel primary
		{
			get
			{
				return UIMgr.Instance.FindPanel<PVPMatchPanel>();
			}
		}

		public static GameObject obj_playerRank
		{
			get
			{
				return PVPMatchPanelTestObject.primary.playerInfo.playerRank.gameObject;
			}
		}

		public static List<GameObject> obj_battleActions
		{
			get
			{
				// Only battle action displays that pass GetActiveAndVisibleObjectsInList are
				// returned.
				return Q.driver.FindAllIn(PVPMatchPanelTestObject.primary, By.Name, "battle_action_display", true).GetActiveAndVisibleObjectsInList();
			}
		}

		public static GameObject obj_shipLevel
		{
			get
			{
				return PVPMatchPanelTestObject.primary.playerInfo.shipLevel.gameObject;
			}
		}

		public static GameObject obj_shipIcon
		{
			get
			{
				return PVPMatchPanelTestObject.primary.playerInfo.ship_icon.gameObject;
			}
		}

		public static GameObject obj_shipShields
		{
			get
			{
				return PVPMatchPanelTestObject.primary.playerInfo.shieldsStat.gameObject;
			}
		}

		public static GameObject obj_shipHull
		{
			get
			{
				return PVPMatchPanelTestObject.primary.playerInfo.hullStat.gameObject;
			}
		}

		/// <summary>
		/// Tickets map to the top bar's pvpBtn, returned as its GameObject.
		/// </summary>
		public static GameObject button_tickets
		{
			get
			{
				return PVPMatchPanelTestObject.primary.topHUDBar.pvpBtn.gameObject;
			}
		}

		public static TextMeshProUGUI gui_tierName
		{
			get
			{
				return PVPMatchPanelTestObject.primary.tierName;
			}
		}

		public static Button button_back
		{
			get
			{
				return PVPMatchPanelTestObject.primary.backBtn;
			}
		}

		public static Button button_close
		{
			get
			{
				return PVPMatchPanelTestObject.primary.closeBtn;
			}
		}

		public static Button button_divisionsAndLeaderboards
		{
			get
			{
				return PVPMatchPanelTestObject.primary.divisionsBtn;
			}
		}

		public static Button button_battlestations
		{
			get
			{
				return PVPMatchPanelTestObject.primary.battleStationsBtn;
			}
		}

		/// <summary>
		/// For each object named opponent_1, its buy_button child is added through AddIfNotDefault,
		/// so opponents without a found button add nothing and the list can be shorter than the
		/// number of opponents.
		/// </summary>
		public static List<GameObject> button_opponentChoices
		{
			get
			{
				List<GameObject> list = Q.driver.FindAllIn(PVPMatchPanelTestObject.primary, By.Name, "opponent_1", true);
				List<GameObject> list2 = new List<GameObject>();
				for (int i = 0; i < list.Count; i++)
				{
					list2.AddIfNotDefault(Q.driver.FindIn(list[i], By.Name, "buy_button", false));
				}
				return list2;
			}
		}

		/// <summary>
		/// Parses the pvpBtn currentEnergy text; empty text yields 0, e.g. "" gives 0 and "7" gives
		/// 7. int.Parse throws a FormatException on text that is not a plain integer, such as
		/// "7/10".
		/// </summary>
		public static int number_currentTickets
		{
			get
			{
				return (PVPMatchPanelTestObject.primary.topHUDBar.pvpBtn.currentEnergy.text.Length <= 0) ? 0 : int.Parse(PVPMatchPanelTestObject.primary.topHUDBar.pvpBtn.currentEnergy.text);
			}
		}
	}
}
