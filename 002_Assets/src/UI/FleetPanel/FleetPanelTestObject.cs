/*
 * Gives automated tests static accessors for controls inside the fleet UI panel: buttons, input
 * fields, text labels and lists of row objects. Most accessors start from the FleetPanel that
 * UIMgr finds, step into one of its sub-panels (create, join, view, squadron create), and either
 * return a field of that sub-panel or search its children by object name through Q.driver. Row
 * accessors such as objects_joinFleetPrefab or objects_fleetMemberPrefab return GameObjects that
 * callers then pass to the methods taking a row, which read the row's component. Those methods
 * report a failure through Q.assert.Fail when given null. The only state kept between reads is the
 * fleet title label, which is stored in a static field after its first lookup.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using System;

namespace TrilleonAutomation
{
	public class FleetPanelTestObject : MonoBehaviour
	{
		#region STATICS
		/// <summary>
		/// Filled by gui_fleetTitle the first time it is read while empty; Unity's == treats a
		/// destroyed object as null, so a destroyed label is looked up again on the next read.
		/// </summary>
		public static TextMeshProUGUI _text_fleetTitle;
		#endregion STATICS

		#region GETTERS
		/// <summary>
		/// Returns the component already on AutomationMaster.StaticSelf, adding one only when none
		/// is there, so repeated reads share a single instance.
		/// </summary>
		public static FleetPanelTestObject steps
		{
			get
			{
				FleetPanelTestObject _result = AutomationMaster.StaticSelf.GetComponent<FleetPanelTestObject>();
				if (_result == null)
					return AutomationMaster.StaticSelf.AddComponent<FleetPanelTestObject>();
				return			_result;
			}
		}

		/// <summary>
		/// Looked up again on every read, so every accessor built on it reflects whichever
		/// FleetPanel UIMgr holds at the moment of the call.
		/// </summary>
		public static FleetPanel primary
		{
			get
			{
				return			UIMgr.Instance.FindPanel<FleetPanel>();
			}
		}

		public static Button button_close
		{
			get
			{
				return			primary.closeButton;
			}
		}

		public static Button button_createFleetTab
		{
			get
			{
				return			primary.fleetCreateTab;
			}
		}

		public static Button button_joinFleetTab
		{
			get
			{
				return			primary.fleetJoinTab;
			}
		}

		public static GameObject panel_fleetSearchPanel
		{
			get
			{
				// Searches only the join sub-panel's children for the object named
				// fleet_search_panel.
				return			Q.driver.FindIn(AutoList.GetChildren(panel_fleetJoin.gameObject), By.Name, "fleet_search_panel", false);
			}
		}

		public static InputField input_searchFleet
		{
			get
			{
				// Keeps children of the fleet panel that carry an InputField and are named exactly
				// fleet_search_inputField, then returns the first one's InputField, or null when
				// no child matches, so callers must check for null.
				List<GameObject> _result = AutoList.GetChildren(primary).FindAll(x=>x.GetComponent<InputField>() != null).FindAll(x=>x.name == "fleet_search_inputField");
				return AutoList.Any(_result)? AutoList.First(_result).GetComponent<InputField>(): null;
			}
		}

		public static Button button_searchFleet
		{
			get
			{
				return			panel_fleetJoin.searchButton;
			}
		} // Button

		/// <summary>
		/// Reads the same primary.squadronCreateState field as panel_squadCreate further down, so
		/// both return one object.
		/// </summary>
		public static SquadronCreatePanel panel_squadCreatePanel
		{	/// SquadronCreatePanel
			get
			{
				return			primary.squadronCreateState;
			}
		}

		public static InputField input_squadronName
		{
			get
			{
				return			panel_squadCreatePanel.squadInputName;
			}
		}

		/// <summary>
		/// Same button as button_squadCreate, since both read createSquadBtn from the squadron
		/// create sub-panel.
		/// </summary>
		public static Button button_createSquad
		{
			get
			{
				return			panel_squadCreatePanel.createSquadBtn;
			}
		}

		public static Button button_backButton
		{
			get
			{
				return			panel_squadCreatePanel.backBtn;
			}
		}

		public static SquadronViewPanel panel_squadView	
		{	/// SquadronViewPanel
			get
			{
				return			panel_fleetView.squadronViewPanel;
			}
		}

		public static TextMeshProUGUI gui_squadMembersTab
		{
			get
			{
				// Searches under squadTab for fleet_list_members_txt; gui_fleetMembersTab searches
				// under fleetTab for the same name, so the tab object the search starts from
				// decides which label comes back.
				return			Q.driver.FindIn(AutoList.GetChildren(panel_fleetView.squadTab.gameObject), By.Name, "fleet_list_members_txt", true).GetComponent<TextMeshProUGUI>();
			}
		}

		public static FleetViewPanel panel_fleetView		
		{	/// FleetViewPanel
			get
			{
				return			primary.fleetViewState;
			}
		}

		public static TextMeshProUGUI gui_fleetMembersTab		
		{
			get
			{
				return			Q.driver.FindIn(AutoList.GetChildren(panel_fleetView.fleetTab.gameObject), By.Name, "fleet_list_members_txt", true).GetComponent<TextMeshProUGUI>();
			}
		}

		public static GameObject button_fleetTab				
		{
			get
			{
				return			panel_fleetView.fleetTab.gameObject;
			}
		}

		public static GameObject button_fleetSquadronTab
		{
			get
			{
				return			panel_fleetView.squadTab.gameObject;
			}
		}

		public static Button button_closeFleetViewPanel		
		{
			get
			{
				// Reaches the view sub-panel straight through primary.fleetViewState, the same
				// object panel_fleetView returns.
				return			primary.fleetViewState.closeMemberPopupBtn;
			}
		}

		public static Button button_disbandSquadron			
		{
			get
			{
				// Searches by name inside the view panel's squadManagementContent object and
				// returns the Button on the match.
				return			Q.driver.FindIn(primary.fleetViewState.squadManagementContent, By.Name, "disband_button", true).GetComponent<Button>();
			}
		}

		public static GameObject button_squadronOptionsTab		
		{
			get
			{
				return			primary.fleetViewState.manageSquadTab.gameObject;
			}
		}

		public static Button button_openCreateSquadron			
		{
			get
			{
				return			primary.fleetViewState.createSquadronBtn;
			}
		}

		public static List<GameObject> objects_fleetMemberPrefab
		{
			get
			{
				// Matches rows by the exact instantiated name with the (Clone) suffix among the
				// children of membersObj; each result can be passed to the string_fleetMember_ and
				// button_fleetMember_ methods.
				return			Q.driver.FindAllIn(AutoList.GetChildren(panel_fleetView.membersObj), By.Name, "fleet_list_member_prefab(Clone)", true);
			}
		}

		public static List<GameObject> objects_squadronInvitees
		{
			get
			{
				// Two-step search: first every squadron_addMember_popup under the fleet panel,
				// then the fleet_addMember_add_btn objects inside those popups only, so add
				// buttons elsewhere in the panel are not returned.
				List<GameObject> _squadronChoices = Q.driver.FindAllIn(primary, By.Name, "squadron_addMember_popup", true);
				return			Q.driver.FindAllIn(_squadronChoices, By.Name, "fleet_addMember_add_btn", true);
			}
		}

		/// <summary>
		/// Expects a row from objects_existingSquadrons and returns the join button held by its
		/// SquadronListBoxPrefab component.
		/// </summary>
		public static Button button_squad_join(GameObject squadron)		
		{
			if (squadron == null)
			{
				Q.assert.Fail("Supplied squadron button was null");
			}
			return			squadron.GetComponent<SquadronListBoxPrefab>().squadJoinButton;
		}

		public static List<GameObject> objects_squadronMembers
		{
			get
			{
				// Row objects named squadron_list_member_prefab under squadMemberList; these are
				// what button_squadMember_remove expects.
				return			Q.driver.FindAllIn(panel_fleetView.squadronViewPanel.squadMemberList, By.Name, "squadron_list_member_prefab", true);
			}
		}

		/// <summary>
		/// Returns the remove button held by the row's SquadronListMemberPrefab component.
		/// </summary>
		public static Button button_squadMember_remove(GameObject member)		
		{
			if (member == null)
			{
				Q.assert.Fail("Supplied squadron member was null");
			}
			return			member.GetComponent<SquadronListMemberPrefab>().memberRemoveButton;
		}

		public static List<GameObject> objects_existingSquadrons				
		{
			get
			{
				// Squadron rows found by name under squadronListRoot; each can be passed to
				// button_squad_join.
				return			Q.driver.FindAllIn(panel_fleetView.squadronViewPanel.squadronListRoot, By.Name, "squadron_list_box_prefab", true);
			}
		}

		public static Button button_leaveSquadron				
		{
			get
			{
				return			panel_squadView.leaveSquadBtn;
			}
		}

		/// <summary>
		/// Expects a row from objects_fleetMemberPrefab and returns the text of its
		/// FleetListMembersPrefab name label; the rank, promote, demote and remove accessors below
		/// read other fields of the same component.
		/// </summary>
		public static string string_fleetMember_name(GameObject fleetMemberChoice)		
		{
			if (fleetMemberChoice == null)
				Q.assert.Fail("Supplied fleet member was null");
			return			fleetMemberChoice.GetComponent<FleetListMembersPrefab>().memberNameText.text;
		}

		public static string string_fleetMember_rank(GameObject fleetMemberChoice)		
		{
			if (fleetMemberChoice == null)
				Q.assert.Fail("Supplied fleet member was null");
			return			fleetMemberChoice.GetComponent<FleetListMembersPrefab>().memberRankText.text;
		}

		public static Button button_fleetMember_promote(GameObject fleetMemberChoice)		
		{
			if (fleetMemberChoice == null)
				Q.assert.Fail("Supplied fleet member was null");
			return			fleetMemberChoice.GetComponent<FleetListMembersPrefab>().memberPromoteButton;
		}

		public static Button button_fleetMember_demote(GameObject fleetMemberChoice)		
		{
			if (fleetMemberChoice == null)
				Q.assert.Fail("Supplied fleet member was null");
			return			fleetMemberChoice.GetComponent<FleetListMembersPrefab>().memberDemoteButton;
		}

		public static Button button_fleetMember_remove(GameObject fleetMemberChoice)		
		{
			if (fleetMemberChoice == null)
				Q.assert.Fail("Supplied fleet member was null");
			return			fleetMemberChoice.GetComponent<FleetListMembersPrefab>().memberRemoveButton;
		}

		public static TextMeshProUGUI gui_fleetTitle
		{
			get
			{
				// Only searches when nothing is stored yet; after that the stored label is
				// returned without checking that it still belongs to the current panel.
				if (_text_fleetTitle == null)
				{
					// Takes the first object named fleet_members among the view panel's children,
					// then the first title_txt inside it, and keeps that label's TextMeshProUGUI.
					GameObject _fleetMembersPane = AutoList.First(Q.driver.FindAllIn(AutoList.GetChildren(panel_fleetView.gameObject), By.Name, "fleet_members", true));
					_text_fleetTitle             = AutoList.First(Q.driver.FindAllIn(_fleetMembersPane, By.Name, "title_txt", false)).GetComponent<TextMeshProUGUI>();
				}
				return			_text_fleetTitle;
			}
		}

		public static GameObject button_managementTab		
		{
			get
			{
				return			panel_fleetView.manageTab.gameObject;
			}
		}

		public static TextMeshProUGUI gui_messageOfTheDay		
		{
			get
			{
				// Searches the whole view sub-panel by name on every read; nothing is stored.
				return Q.driver.FindIn(panel_fleetView.gameObject, By.Name, "fleet_motd_temp_text", false).GetComponent<TextMeshProUGUI>();
			}
		}

		public static Button button_editMessageOfTheDay		
		{
			get
			{
				return Q.driver.FindIn(panel_fleetView.gameObject, By.Name, "edit_message_btn", false).GetComponent<Button>();
			}
		}

		public static GameObject popup_editMessageOfTheDay		
		{
			get
			{
				// Found anywhere under the fleet panel; the MOTD input, submit, close and
				// entered-text accessors all search inside this popup, so they depend on it being
				// found first.
				return Q.driver.FindIn(primary, By.Name, "motd_popup", false);
			}
		}

		public static InputField input_messageOfTheDay		
		{
			get
			{
				return Q.driver.FindIn(popup_editMessageOfTheDay, By.Name, "motd_input", false).GetComponent<InputField>();
			}
		}

		public static Button button_editMessageSubmit		
		{
			get
			{
				return Q.driver.FindIn(popup_editMessageOfTheDay, By.Name, "motd_submit_btn", false).GetComponent<Button>();
			}
		}

		public static Button button_disbandFleet				
		{
			get
			{
				return			panel_fleetView.disbandFleetBtn;
			}
		}

		public static Button button_manageFleet_rightOptionArrow		
		{
			get
			{
				return			panel_fleetView.rightOptionArrow;
			}
		}

		public static Button button_createFleet_rightOptionArrow		
		{
			get
			{
				return			panel_fleetCreate.rightOptionArrow;
			}
		}

		public static Button button_createFleet_leftOptionArrow		
		{
			get
			{
				return			panel_fleetCreate.leftOptionArrow;
			}
		}

		public static Button button_manage_leftOptionArrow		
		{
			get
			{
				return			panel_fleetView.leftOptionArrow;
			}
		}

		public static TextMeshProUGUI gui_manageFleet_enrollmentStatus		
		{
			get
			{
				// Returns the view panel's optionsTxt directly, while the create-panel version
				// below passes its optionsTxt through GetComponent<TextMeshProUGUI>.
				return			panel_fleetView.optionsTxt;
			}
		}

		public static TextMeshProUGUI gui_createFleet_enrollmentStatus		
		{
			get
			{
				return			panel_fleetCreate.optionsTxt.GetComponent<TextMeshProUGUI>();
			}
		}

		public static Button button_manage_confirmEnrollmentStatus		
		{
			get
			{
				return			panel_fleetView.confirmEnrollBtn;
			}
		}

		public static Button button_closeMessageOfTheDay		
		{
			get
			{
				return Q.driver.FindIn(popup_editMessageOfTheDay, By.Name, "close_motd_btn", false).GetComponent<Button>();
			}
		}

		public static Text text_messageEnteredText		
		{
			get
			{
				return Q.driver.FindIn(popup_editMessageOfTheDay, By.Name, "motd_entered_txt", false).GetComponent<Text>();
			}
		}

		public static FleetJoinPanel panel_fleetJoin		
		{	/// FleetJoinPanel
			get
			{
				return			primary.fleetJoinState;
			}
		}
		#endregion GETTERS

		#region METHODS
		/// <summary>
		/// Expects a row from objects_joinFleetPrefab and finds the child named join_fleet_btn
		/// inside it.
		/// </summary>
		public static Button button_joinFleet(GameObject joinFleetPrefab)		
		{
			if (joinFleetPrefab == null)
				Q.assert.Fail("Supplied joinFleetPrefab was null");
			return			Q.driver.FindIn(joinFleetPrefab, By.Name, "join_fleet_btn", false).GetComponent<Button>();
		}

		/// <summary>
		/// Finds the fleet name label, fleet_list_name_txt, inside a join-list row.
		/// </summary>
		public static TextMeshProUGUI gui_fleetName	(GameObject joinFleetPrefab				)
		{
			if (joinFleetPrefab == null)
				Q.assert.Fail("Supplied joinFleetPrefab was null");
			return			Q.driver.FindIn(joinFleetPrefab, By.Name, "fleet_list_name_txt", false).GetComponent<TextMeshProUGUI>();
		}

		/// <summary>
		/// Finds the member count label inside a join-list row; it uses the same object name as the
		/// members tab labels, but searches only within the given row.
		/// </summary>
		public static TextMeshProUGUI gui_fleetMemberCount	(GameObject joinFleetPrefab				)
		{
			if (joinFleetPrefab == null)
				Q.assert.Fail("Supplied joinFleetPrefab was null");
			return			Q.driver.FindIn(joinFleetPrefab, By.Name, "fleet_list_members_txt", false).GetComponent<TextMeshProUGUI>();
		}
		public static List<GameObject> objects_joinFleetPrefab
		{
			get
			{
				// Finds every fleet_list_box_prefab under the join sub-panel, keeps those with a
				// FleetListBoxPrefab, then drops any whose fleet name contains a space or a
				// percent sign; for example "Alpha" is kept, while "Alpha Team" and "50%" are
				// dropped.
				return Q.driver.FindAllIn(panel_fleetJoin.gameObject, By.Name, "fleet_list_box_prefab", true).FindAll(x=>x.GetComponent<FleetListBoxPrefab>() != null).FindAll(x=> {var fleetName = x.GetComponent<FleetListBoxPrefab>().fleetNameTxt.text; return !fleetName.Contains(" ") && !fleetName.Contains("%");});
			}
		}
		public static Button button_joinFleet_random
		{
			get
			{
				// Rebuilt from the current list on each read; with three Join rows the index comes
				// from Q.help.RandomIndex(3), and with none the result is null.
				List<Button> _joinButtonObjects = buttons_joinFleet;
				if (AutoList.Any(_joinButtonObjects))
					return _joinButtonObjects[Q.help.RandomIndex(_joinButtonObjects.Count)];
				return null;
			}
		}

		public static List<Button> buttons_joinFleet
		{
			get
			{
				// Keeps only rows whose join label text is exactly "Join"; rows reading "Apply" go
				// to buttons_applyFleet, and rows with any other label appear in neither list.
				List<GameObject> _fleetChoices = objects_joinFleetPrefab.FindAll(x=>x.GetComponent<FleetListBoxPrefab>().fleetJoinText.text == "Join");
				List<Button> _result = new List<Button>();
				for (int i = 0; i < _fleetChoices.Count; i++) {_result.Add(_fleetChoices[i].GetComponent<FleetListBoxPrefab>().fleetJoinButton);}
				return _result;
			}
		}

		public static Button button_applyFleet_random
		{
			get {
				List<Button> _applyButtonObjects = buttons_applyFleet;
				if (AutoList.Any(_applyButtonObjects))
					return _applyButtonObjects[Q.help.RandomIndex(_applyButtonObjects.Count)];
				return null;
			}
		}

		public static List<Button> buttons_applyFleet
		{
			get
			{
				// Same filtering as buttons_joinFleet, but for rows whose join label text is
				// exactly "Apply".
				List<GameObject> _fleetChoices = objects_joinFleetPrefab.FindAll(x=>x.GetComponent<FleetListBoxPrefab>().fleetJoinText.text == "Apply");
				List<Button> _result = new List<Button>();
				for (int i = 0; i < _fleetChoices.Count; i++) {_result.Add(_fleetChoices[i].GetComponent<FleetListBoxPrefab>().fleetJoinButton);}
				return _result;
			}
		}
		public static GameObject button_leaveFleet
		{
			get
			{
				// Returns the GameObject found by name rather than a Button, unlike most button_
				// accessors here.
				return Q.driver.FindIn(panel_fleetView.gameObject, By.Name, "fleet_member_leave_button", true);
			}
		}
		public static FleetCreatePanel panel_fleetCreate
		{	/// FleetCreatePanel
			get
			{
				return primary.fleetCreateState;
			}
		}

		public static Button button_fleetCreate
		{
			get
			{
				return		panel_fleetCreate.fleetCreateButton;
			}
		}

		public static InputField input_fleetName
		{
			get
			{
				return		panel_fleetCreate.fleetInputName;
			}
		}

		public static TextMeshProUGUI gui_fleetAvailableFeedback
		{
			get
			{
				return		panel_fleetCreate.fleetAvailableFeedback;
			}
		}
		public static SquadronCreatePanel panel_squadCreate
		{	/// SquadronCreatePanel
			get
			{
				return		primary.squadronCreateState;
			}
		}

		public static Button button_squadCreate 
		{
			get
			{
				return		panel_squadCreate.createSquadBtn;
			}
		}

		public static TextMeshProUGUI gui_squadAvailableFeedback
		{
			get
			{
				return		panel_squadCreate.squadAvailableFeedback;
			}
		}


		public static Button button_inviteFleetMembersBtn
		{
			get
			{
				return		primary.fleetViewState.inviteMembersBtn;
			}
		}
		public static GameObject button_inviteSquadMembersBtn
		{
			get
			{
				// Collects every squad_management_content object under the view sub-panel, then
				// returns the first add_members_btn found inside any of them.
				List<GameObject> _squadManagementContent =  Q.driver.FindAllIn(primary.fleetViewState, By.Name, "squad_management_content", true);
				return		Q.driver.FindIn(_squadManagementContent, By.Name, "add_members_btn", true);
			}
		}
		public static Button button_invitePlayer
		{
			get
			{
				// Takes the first object named Member_add_btn anywhere under the fleet panel that
				// has a Button, or null when none does.
				List<GameObject> _fleetManagement = Q.driver.FindAllIn(primary, By.Name, "Member_add_btn", true).FindAll(x=>x.GetComponent<Button>() != null);
				if (AutoList.Any(_fleetManagement))
					return AutoList.First(_fleetManagement).GetComponent<Button>();
				return null;
			}
		}
		public static InputField input_inviteDbid
		{
			get
			{
				// Same lookup pattern as button_invitePlayer: the first fleet_addMember_input
				// under the fleet panel that carries an InputField, otherwise null.
				List<GameObject> _fleetManagement = Q.driver.FindAllIn(primary, By.Name, "fleet_addMember_input", true).FindAll(x=>x.GetComponent<InputField>() != null);
				if (AutoList.Any(_fleetManagement))
					return AutoList.First(_fleetManagement).GetComponent<InputField>();
				return null;
			}
		}
		public static TextMeshProUGUI gui_inviteMembersBtn
		{
			get
			{
				return		primary.fleetViewState.addMemberConfirmText;
			}
		}
		#endregion METHODS
	}
}
