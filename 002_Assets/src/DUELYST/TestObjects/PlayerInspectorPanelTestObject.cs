/*
 * Gives automation tests static access to the buttons and rank text of the PlayerInspectorPanel.
 * Each accessor reads a field off primary, which asks UIMgr for the panel again on every call, so
 * a test always sees the current panel instance. None of the accessors checks for null, so the
 * panel has to be found before any button or text is read.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace TrilleonAutomation
{
	public class PlayerInspectorPanelTestObject : MonoBehaviour
	{
		#region Components
		public static PlayerInspectorPanelTestObject steps
		{
			get
			{
				// Reuses the instance already attached to AutomationMaster.StaticSelf and adds one
				// only when none is there, so repeated calls share a single component.
				PlayerInspectorPanelTestObject component = AutomationMaster.StaticSelf.GetComponent<PlayerInspectorPanelTestObject>();
				if (component == null)
				{
					return AutomationMaster.StaticSelf.AddComponent<PlayerInspectorPanelTestObject>();
				}
				return component;
			}
		}

		public static PlayerInspectorPanel primary
		{
			get
			{
				return UIMgr.Instance.FindPanel<PlayerInspectorPanel>();
			}
		}
		#endregion

		#region Buttons
		public static Button button_close
		{
			get
			{
				return primary.closePanelButton;
			}
		}
		public static Button button_promote
		{
			get
			{
				return primary.promoteBtn;
			}
		}
		public static Button button_promoteToAdmiral
		{
			get
			{
				return primary.promoteLeaderBtn;
			}
		}
		public static Button button_demote
		{
			get
			{
				return primary.demoteBtn;
			}
		}
		public static Button button_dismissFleet
		{
			get
			{
				return primary.dimissFleetBtn;
			}
		}
		public static Button button_dismissSquad
		{
			get
			{
				return primary.dismissSquadBtn;
			}
		}
		public static Button button_addFriend
		{
			get
			{
				return primary.friendBtn;
			}
		}
		public static Button button_block
		{
			get
			{
				return primary.blockBtn;
			}
		}
		public static Button button_mute
		{
			get
			{
				return primary.muteBtn;
			}
		}
		#endregion

		#region GUI
		public static TextMeshProUGUI gui_currentRank
		{
			get
			{
				return primary.currentRankTxt;
			}
		}
		#endregion
	}
}
