/*
 * Gives automation tests the ShipBattleStartPanel's battle slot buttons, crew choice buttons, crew
 * panel close button and engage button. Slot, close and engage buttons come from fields of the
 * panel, while crew choices are found by name under the crew panel on every read, so they match
 * the cards shown at that moment.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;

namespace TrilleonAutomation
{
	public class ShipBattleStartPanelTestObject : MonoBehaviour
	{
		#region Components
		public static ShipBattleStartPanelTestObject steps
		{
			get
			{
				ShipBattleStartPanelTestObject component = AutomationMaster.StaticSelf.GetComponent<ShipBattleStartPanelTestObject>();
				if (component == null)
				{
					return AutomationMaster.StaticSelf.AddComponent<ShipBattleStartPanelTestObject>();
				}
				return component;
			}
		}

		public static ShipBattleStartPanel primary
		{
			get
			{
				return UIMgr.Instance.FindPanel<ShipBattleStartPanel>();
			}
		}
		#endregion

		#region Buttons
		public static List<Button> buttons_battleSlot
		{
			get
			{
				List<Button> returnThis = new List<Button>();
				List<BattleStationSlotDisplay> actionSlots = primary.battleStations.actionSlots.ToList();
				for (int i = 0; i < actionSlots.Count; i++)
				{
					// Keeps the order of actionSlots, so an index in the result matches the slot's
					// position.
					returnThis.Add(actionSlots[i].button);
				}
				return returnThis;
			}
		}

		public static List<Button> buttons_crewChoice
		{
			get
			{
				List<Button> returnThis = new List<Button>();
				List<GameObject> crewChoices = Q.driver.FindAllIn(primary.battleStations.crewPanel.gameObject, By.Name, "battle_action_crewcard", true);
				for (int i = 0; i < crewChoices.Count; i++)
				{
					// A card without a Button component adds a null entry, because GetComponent
					// returns null in that case.
					returnThis.Add(crewChoices[i].GetComponent<Button>());
				}
				return returnThis;
			}
		}

		public static Button button_closeCrewChoice
		{
			get
			{
				return primary.battleStations.crewPanel.closeBtn;
			}
		}

		public static Button button_engage
		{
			get
			{
				return primary.engageBtn.button;
			}
		}
		#endregion
	}
}
