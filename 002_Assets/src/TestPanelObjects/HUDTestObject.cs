/*
 * Gives automated tests static access to the heads-up display's buttons and labels, each getter
 * resolving the HUD through UIMgr.Instance.FindPanel on every read and then following the HUD's
 * own fields. The quest getters instead search child objects by name and chain: container_quests
 * picks the notification container, and buttons_questNotifier searches that container's children.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TrilleonAutomation
{
	public class HUDTestObject : MonoBehaviour
	{
		/// <summary>
		/// Returns the component on AutomationMaster.StaticSelf, adding it only on first access so
		/// later reads reuse it.
		/// </summary>
		public static HUDTestObject steps
		{
			get
			{
				HUDTestObject hudtestObject = AutomationMaster.StaticSelf.GetComponent<HUDTestObject>();
				return (!(hudtestObject == null)) ? hudtestObject : AutomationMaster.StaticSelf.AddComponent<HUDTestObject>();
			}
		}

		public static HUD primary
		{
			get
			{
				return UIMgr.Instance.FindPanel<HUD>();
			}
		}

		public static Button button_btnCharPanel
		{
			get
			{
				return HUDTestObject.primary.topHudBar.playerContainer.btnCharPanel;
			}
		}

		/// <summary>
		/// Returns the top bar's stimpackTimer GameObject rather than a Button component.
		/// </summary>
		public static GameObject button_chronitonPack
		{
			get
			{
				return HUDTestObject.primary.topHudBar.stimpackTimer.gameObject;
			}
		}

		public static Button button_shuttles
		{
			get
			{
				return HUDTestObject.primary.locationInfoPanel.shuttleBtn;
			}
		}

		public static Button button_gauntlet
		{
			get
			{
				return HUDTestObject.primary.gauntletMarker.button;
			}
		}

		public static TextMeshProUGUI gui_gauntletNotificationPip
		{
			get
			{
				return HUDTestObject.primary.gauntletMarker.notification.countTxt;
			}
		}

		public static Button button_arena
		{
			get
			{
				return HUDTestObject.primary.pvpMarker.button;
			}
		}

		public static Button button_cadetChallenges
		{
			get
			{
				return HUDTestObject.primary.challengeMarker.button;
			}
		}

		public static Button button_crew
		{
			get
			{
				return HUDTestObject.primary.btnCrew;
			}
		}

		public static Button button_galaxyMap
		{
			get
			{
				return HUDTestObject.primary.btnSystemView;
			}
		}

		public static Button button_sectorMap
		{
			get
			{
				return HUDTestObject.primary.btnSectorMap;
			}
		}

		public static Button button_fleets
		{
			get
			{
				return HUDTestObject.primary.btnFleet;
			}
		}

		public static TextMeshProUGUI gui_playerName
		{
			get
			{
				return HUDTestObject.primary.topHudBar.playerContainer.txtPlayerName;
			}
		}

		public static List<GameObject> buttons_questNotifier
		{
			get
			{
				// Only notifiers active in the hierarchy are kept, so hidden ones are left out of
				// the result.
				return Q.driver.FindAllIn(HUDTestObject.container_quests.GetChildren(), By.Name, "quest_notifier", true).FindAll((GameObject x) => x.activeInHierarchy);
			}
		}

		public static GameObject container_quests
		{
			get
			{
				// Searches only the HUD's children and takes the first object named
				// notification_container.
				return Q.driver.FindAllIn(HUDTestObject.primary.gameObject.GetChildren(), By.Name, "notification_container", false).First<GameObject>();
			}
		}

		public static Button button_menu
		{
			get
			{
				return HUDTestObject.primary.btnMenu;
			}
		}

		public static Button button_timePortal
		{
			get
			{
				// The time portal maps to the HUD's btnShop field.
				return HUDTestObject.primary.btnShop;
			}
		}

		public static TextMeshProUGUI gui_planetName
		{
			get
			{
				return HUDTestObject.primary.locationInfoPanel.txtOrbitalName;
			}
		}
	}
}
