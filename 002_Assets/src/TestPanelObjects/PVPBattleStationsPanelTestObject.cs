/*
 * Exposes the battle stations panel's crew slots, crew cards and buttons to tests as static
 * lookups, resolving the panel through FindPanel on every read. It has no steps property, so there
 * is no instance to start coroutines on.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TrilleonAutomation
{
	public class PVPBattleStationsPanelTestObject : MonoBehaviour
	{
		public static PVPBattleStationsPanel primary
		{
			get
			{
				return UIMgr.Instance.FindPanel<PVPBattleStationsPanel>();
			}
		}

		public static List<GameObject> buttons_shipCrewSlot
		{
			get
			{
				// Keeps only slots that pass GetActiveAndVisibleObjectsInList.
				return Q.driver.FindAllIn(PVPBattleStationsPanelTestObject.primary, By.Name, "crew_slot_", true).GetActiveAndVisibleObjectsInList();
			}
		}

		/// <summary>
		/// Filters the same cards as buttons_crewChoice, keeping those whose stationed_group child
		/// does not pass Q.driver's active, visible and interactable check.
		/// </summary>
		public static List<GameObject> buttons_unStationedCrewChoice
		{
			get
			{
				List<GameObject> list = Q.driver.FindAllIn(PVPBattleStationsPanelTestObject.primary, By.Name, "battle_action_crewcard(Clone)", true);
				List<GameObject> list2 = new List<GameObject>();
				for (int i = 0; i < list.Count; i++)
				{
					GameObject x = Q.driver.FindIn(list[i], By.Name, "stationed_group", true);
					if (!Q.driver.IsActiveVisibleAndInteractable(x, false))
					{
						list2.Add(list[i]);
					}
				}
				return list2;
			}
		}

		public static List<GameObject> buttons_crewChoice
		{
			get
			{
				return Q.driver.FindAllIn(PVPBattleStationsPanelTestObject.primary, By.Name, "battle_action_crewcard(Clone)", true);
			}
		}

		public static Button button_engage
		{
			get
			{
				return PVPBattleStationsPanelTestObject.primary.engageBtn;
			}
		}

		public static Button button_close
		{
			get
			{
				return PVPBattleStationsPanelTestObject.primary.EscapeButton;
			}
		}
	}
}
