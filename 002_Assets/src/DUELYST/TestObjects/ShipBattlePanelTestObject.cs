/*
 * Lists the ShipBattlePanel's action buttons for automation tests, taking them from the panel's
 * actionButtons array.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;

namespace TrilleonAutomation
{
	public class ShipBattlePanelTestObject : MonoBehaviour
	{
		#region Components
		public static ShipBattlePanelTestObject steps
		{
			get
			{
				ShipBattlePanelTestObject component = AutomationMaster.StaticSelf.GetComponent<ShipBattlePanelTestObject>();
				if (component == null)
				{
					return AutomationMaster.StaticSelf.AddComponent<ShipBattlePanelTestObject>();
				}
				return component;
			}
		}

		public static ShipBattlePanel primary
		{
			get
			{
				return UIMgr.Instance.FindPanel<ShipBattlePanel>();
			}
		}
		#endregion

		#region Actions
		public static List<Button> buttons_action
		{
			get
			{
				ShipBattleActionButton[] actionsButtons = primary.actionButtons;
				List<Button> returnThis = new List<Button>();
				for (int i = 0; i < actionsButtons.Length; i++)
				{
					// Only actions whose component is active and enabled are returned. Hidden
					// actions are left out, so positions in the result shift as actions appear or
					// hide.
					if (actionsButtons[i].isActiveAndEnabled)
					{
						returnThis.Add(actionsButtons[i].button);
					}
				}
				return returnThis;
			}
		}
		#endregion
	}
}
