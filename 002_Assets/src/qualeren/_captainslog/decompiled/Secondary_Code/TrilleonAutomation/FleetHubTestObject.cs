/*
 * Resolves the fleet hub screen's buttons, input fields, labels, popups and list rows so automated
 * test steps can read and click them. Every lookup starts from primary, the FleetHubPanel returned
 * by UIMgr.Instance.FindPanel, or from a popup found by name beneath it. Some members read fields
 * straight off the panel. Others search for child objects by name through Q.driver.FindIn or
 * FindAllIn, and list members keep only rows whose label text matches exactly. Nothing is cached,
 * so each read reflects the UI as it stands at that moment, and a popup must be open before its
 * child lookups can return anything.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace TrilleonAutomation
{
    /// <summary>
    /// Apart from steps, every member is static and resolves its target afresh on each call, so
    /// callers need no instance and no setup order beyond the relevant screen or popup being shown.
    /// </summary>
    public class FleetHubTestObject : MonoBehaviour
    {
        /// <summary>
        /// Gets this component from the AutomationMaster.StaticSelf object and attaches one on
        /// first use, so repeated reads share a single instance instead of adding a new one each
        /// time.
        /// </summary>
        public static FleetHubTestObject steps
        {
            get
            {
                FleetHubTestObject fleetHubTestObject = AutomationMaster.StaticSelf.GetComponent<FleetHubTestObject>();
                // This relies on Unity's overloaded equality, which also treats a destroyed
                // component as null, so a destroyed instance gets replaced rather than returned.
                if (fleetHubTestObject == null)
                {
                    return AutomationMaster.StaticSelf.AddComponent<FleetHubTestObject>();
                }
                return fleetHubTestObject;
            }
        }

        /// <summary>
        /// The panel is looked up again on every access, and every property below goes through
        /// this, so a property read twice can yield objects from different panel instances if the
        /// UI was rebuilt in between.
        /// </summary>
        public static FleetHubPanel primary
        {
            get
            {
                return UIMgr.Instance.FindPanel<FleetHubPanel>();
            }
        }

        public static Button button_closeFleets
        {
            get
            {
                // Prefers the intro close button whenever Q.driver.IsActiveVisibleAndInteractable
                // reports it usable. Otherwise it falls back to the regular close button, so one
                // property serves both states of the screen.
                if (Q.driver.IsActiveVisibleAndInteractable(FleetHubTestObject.primary.closeIntroBtn))
                {
                    return FleetHubTestObject.primary.closeIntroBtn;
                }
                return FleetHubTestObject.primary.closeBtn;
            }
        }

        public static Button button_autoJoinFleet
        {
            get
            {
                return null;
            }
        }

        public static Button button_fleetJoinView
        {
            get
            {
                return null;
            }
        }

        public static Button button_leaveFleet
        {
            get
            {
                return FleetHubTestObject.primary.leaveFleetBtn;
            }
        }

        public static InputField input_fleetSearch
        {
            get
            {
                InputField result = null;
                // Yields null either when no object named fleetsearch_input is found or when that
                // object has no InputField, so callers must check before typing.
                GameObject gameObject = Q.driver.FindIn(FleetHubTestObject.primary, By.Name, "fleetsearch_input", false);
                if (gameObject != null)
                {
                    result = gameObject.GetComponent<InputField>();
                }
                return result;
            }
        }

        public static string string_randomOpenFleetName
        {
            get
            {
                // Keeps only list rows carrying a FleetHubListBoxPrefab whose join label reads
                // exactly "Join". It passes them to AutoList.Random and returns the fleet name
                // text of the row that comes back.
                return AutoList.Random<GameObject>(FleetHubTestObject.objs_all_fleetJoinOptions.FindAll((GameObject x) => x.GetComponent<FleetHubListBoxPrefab>() != null && x.GetComponent<FleetHubListBoxPrefab>().fleetJoinText.text == "Join")).GetComponent<FleetHubListBoxPrefab>().fleetNameTxt.text;
            }
        }

        public static Button button_searchFleets
        {
            get
            {
                return FleetHubTestObject.primary.searchBtn;
            }
        }

        /// <summary>
        /// Unity appends "(Clone)" to the names of instantiated prefabs, so matching this exact
        /// name collects every fleet row the list spawned, including ones labeled "Apply".
        /// </summary>
        public static List<GameObject> objs_all_fleetJoinOptions
        {
            get
            {
                return Q.driver.FindAllIn(FleetHubTestObject.primary, By.Name, "fleethub_list_box_prefab(Clone)", true);
            }
        }

        public static List<Button> buttons_fleetJoin
        {
            get
            {
                List<GameObject> objs_fleetJoin = FleetHubTestObject.objs_all_fleetJoinOptions;
                List<Button> list = new List<Button>();
                for (int i = 0; i < objs_fleetJoin.Count; i++)
                {
                    FleetHubListBoxPrefab component = objs_fleetJoin[i].GetComponent<FleetHubListBoxPrefab>();
                    // The comparison is exact and case-sensitive: a row labeled "join" or "Join "
                    // is skipped, and rows without the prefab component are ignored instead of
                    // throwing.
                    if (component != null && component.fleetJoinText.text == "Join")
                    {
                        list.Add(component.fleetJoinButton);
                    }
                }
                return list;
            }
        }

        public static List<Button> buttons_fleetApply
        {
            get
            {
                List<GameObject> objs_fleetJoin = FleetHubTestObject.objs_all_fleetJoinOptions;
                List<Button> list = new List<Button>();
                for (int i = 0; i < objs_fleetJoin.Count; i++)
                {
                    FleetHubListBoxPrefab component = objs_fleetJoin[i].GetComponent<FleetHubListBoxPrefab>();
                    // Same scan as buttons_fleetJoin with the other label. A row whose text is
                    // neither "Join" nor "Apply" appears in neither list, and both lists hold the
                    // same fleetJoinButton field of their rows.
                    if (component != null && component.fleetJoinText.text == "Apply")
                    {
                        list.Add(component.fleetJoinButton);
                    }
                }
                return list;
            }
        }

        public static InputField input_fleetCreateName
        {
            get
            {
                InputField result = null;
                // Same null-when-missing pattern as input_fleetSearch, searching the panel for
                // fleetname_input.
                GameObject gameObject = Q.driver.FindIn(FleetHubTestObject.primary, By.Name, "fleetname_input", false);
                if (gameObject != null)
                {
                    result = gameObject.GetComponent<InputField>();
                }
                return result;
            }
        }

        public static TextMeshProUGUI gui_fleetNameAvailable
        {
            get
            {
                return FleetHubTestObject.primary.fleetNameAvail;
            }
        }

        /// <summary>
        /// This reads the fleet-creation flipper; gui_fleetEnrollmentState further down reads the
        /// separate management flipper (mgmtEnrollmentFlipper), despite the similar name.
        /// </summary>
        public static TextMeshProUGUI gui_fleetEnrollmentStateText
        {
            get
            {
                return FleetHubTestObject.primary.fleetEnrollmentFlipper.CurrentValueTxt;
            }
        }

        public static Button button_fleetEnrollmentState_rightOptionArrow
        {
            get
            {
                return FleetHubTestObject.primary.fleetEnrollmentFlipper.rightBtn;
            }
        }

        public static Button button_fleetEnrollmentState_leftOptionArrow
        {
            get
            {
                return FleetHubTestObject.primary.fleetEnrollmentFlipper.leftBtn;
            }
        }

        /// <summary>
        /// Returns the GameObject behind createFleetBtn rather than the Button itself, unlike most
        /// panel-field properties here.
        /// </summary>
        public static GameObject button_createFleet
        {
            get
            {
                return FleetHubTestObject.primary.createFleetBtn.gameObject;
            }
        }

        public static TextMeshProUGUI gui_fleetName
        {
            get
            {
                return FleetHubTestObject.primary.fleetName;
            }
        }

        public static TextMeshProUGUI gui_motdText
        {
            get
            {
                return FleetHubTestObject.primary.motdText;
            }
        }

        public static Button button_fleetManage_close
        {
            get
            {
                return FleetHubTestObject.primary.mgmtCloseBtn;
            }
        }

        public static Button button_fleetManage
        {
            get
            {
                return FleetHubTestObject.primary.fleetMgmtBtn;
            }
        }

        public static TextMeshProUGUI gui_fleetEnrollmentState
        {
            get
            {
                return FleetHubTestObject.primary.mgmtEnrollmentFlipper.CurrentValueTxt;
            }
        }

        /// <summary>
        /// Parent for the fleet-modify lookups below. If it resolves to nothing, those searches
        /// have no root to look under.
        /// </summary>
        public static GameObject obj_fleetManagePopup
        {
            get
            {
                return Q.driver.FindIn(FleetHubTestObject.primary, By.Name, "fleet_manage_popup", false);
            }
        }

        public static GameObject button_fleetModify_EnrollmentState_rightOptionArrow
        {
            get
            {
                // The arrow names recur inside the squad manage popup, so scoping the search to
                // this popup is what tells the two pairs apart.
                return Q.driver.FindIn(FleetHubTestObject.obj_fleetManagePopup, By.Name, "btn_fleet_enrollment_rightButton", true);
            }
        }

        public static GameObject button_fleetModify_EnrollmentState_leftOptionArrow
        {
            get
            {
                return Q.driver.FindIn(FleetHubTestObject.obj_fleetManagePopup, By.Name, "btn_fleet_enrollment_leftButton", true);
            }
        }

        public static TextMeshProUGUI gui_changeFleetEnrollmentStatus
        {
            get
            {
                TextMeshProUGUI result = null;
                // Null when the label object is absent or carries no TextMeshProUGUI component.
                GameObject gameObject = Q.driver.FindIn(FleetHubTestObject.obj_fleetManagePopup, By.Name, "txt_fleet_enrollment_state", true);
                if (gameObject != null)
                {
                    result = gameObject.GetComponent<TextMeshProUGUI>();
                }
                return result;
            }
        }

        public static GameObject button_fleetManage_changeFleetEnrollmentStatus
        {
            get
            {
                return Q.driver.FindIn(FleetHubTestObject.obj_fleetManagePopup, By.Name, "change_fleet_enrollment_btn", true);
            }
        }

        public static Button button_inviteFleetMember
        {
            get
            {
                return FleetHubTestObject.primary.mgmtInviteBtn;
            }
        }

        /// <summary>
        /// Root for the invite-member field, add button and validation note below, all of which
        /// search only within it.
        /// </summary>
        public static GameObject obj_fleetMemberInvitePopup
        {
            get
            {
                return Q.driver.FindIn(FleetHubTestObject.primary, By.Name, "fleet_inviteMember_popup", false);
            }
        }

        public static InputField input_inviteMember
        {
            get
            {
                InputField result = null;
                // Null when the popup lacks fleet_inviteMember_input or that object has no
                // InputField.
                GameObject gameObject = Q.driver.FindIn(FleetHubTestObject.obj_fleetMemberInvitePopup, By.Name, "fleet_inviteMember_input", false);
                if (gameObject != null)
                {
                    result = gameObject.GetComponent<InputField>();
                }
                return result;
            }
        }

        public static GameObject button_inviteDbidToFleet
        {
            get
            {
                return Q.driver.FindIn(FleetHubTestObject.obj_fleetMemberInvitePopup, By.Name, "fleet_inviteMember_add_btn", true);
            }
        }

        public static TextMeshProUGUI gui_invitePlayerValidation
        {
            get
            {
                TextMeshProUGUI result = null;
                // The validation note comes back null if missing, so a test checking feedback text
                // must handle that case.
                GameObject gameObject = Q.driver.FindIn(FleetHubTestObject.obj_fleetMemberInvitePopup, By.Name, "fleet_inviteMember_note_txt", true);
                if (gameObject != null)
                {
                    result = gameObject.GetComponent<TextMeshProUGUI>();
                }
                return result;
            }
        }

        /// <summary>
        /// Parses the member_number label as an integer. Example: text "12" yields 12. Text
        /// "12/30", a missing object or a missing component all leave the result at 0, because
        /// int.TryParse sets it to 0 on failure.
        /// </summary>
        public static int num_fleetMembers
        {
            get
            {
                int result = 0;
                GameObject gameObject = Q.driver.FindIn(FleetHubTestObject.module_fleetMembers, By.Name, "member_number", true);
                if (gameObject != null)
                {
                    TextMeshProUGUI component = gameObject.GetComponent<TextMeshProUGUI>();
                    if (component != null)
                    {
                        int.TryParse(component.text, out result);
                    }
                }
                return result;
            }
        }

        public static FleetMemberModule module_fleetMembers
        {
            get
            {
                return null;
            }
        }

        public static List<GameObject> objs_fleetMemberList
        {
            get
            {
                // Uses the same row name as obj_squadMembers; only the module searched under
                // differs.
                return Q.driver.FindAllIn(FleetHubTestObject.module_fleetMembers, By.Name, "fleethub_member_list_item(Clone)", true);
            }
        }

        public static GameObject SelectFleetMemberListItemByPlayerName(string name)
        {
            // List.Find returns the first row whose memberName text equals the given name exactly,
            // so with duplicate names only the earliest row is returned, and with no match the
            // result is null.
            return FleetHubTestObject.objs_fleetMemberList.Find((GameObject x) => x.GetComponent<FleetHubListMembersPrefab>() != null && x.GetComponent<FleetHubListMembersPrefab>().memberName.text == name);
        }

        public static Button button_closeInviteMemberPopup
        {
            get
            {
                return FleetHubTestObject.primary.fleetInviteMemberCloseBtn;
            }
        }

        public static Button button_editMotd
        {
            get
            {
                return FleetHubTestObject.primary.writeMOTDBtn;
            }
        }

        public static Button button_saveMotd
        {
            get
            {
                return FleetHubTestObject.primary.submitMotdBtn;
            }
        }

        public static InputField input_motd
        {
            get
            {
                InputField result = null;
                // Looks up motd_input anywhere under the panel and returns null if it or its
                // InputField is missing.
                GameObject gameObject = Q.driver.FindIn(FleetHubTestObject.primary, By.Name, "motd_input", false);
                if (gameObject != null)
                {
                    result = gameObject.GetComponent<InputField>();
                }
                return result;
            }
        }

        /// <summary>
        /// Root for the squad-creation lookups: name input, availability check, enrollment arrows
        /// and create button.
        /// </summary>
        public static GameObject obj_squadCreatePopup
        {
            get
            {
                return Q.driver.FindIn(FleetHubTestObject.primary, By.Name, "squad_create_popup", false);
            }
        }

        public static List<GameObject> buttons_joinSquadButtons
        {
            get
            {
                return null;
            }
        }

        public static Button button_createSquad
        {
            get
            {
                return null;
            }
        }

        public static List<GameObject> obj_squadMembers
        {
            get
            {
                // Collects spawned member rows under the squad manage module rather than the whole
                // panel, keeping fleet-level member rows out.
                return Q.driver.FindAllIn(FleetHubTestObject.module_squadManageModule, By.Name, "fleethub_member_list_item(Clone)", true);
            }
        }

        public static GameObject GetDismissButtonFromSquadMember(GameObject squadMember)
        {
            // Scoped to one squad member row, so each row yields its own dismiss_btn instead of
            // the first one on screen.
            return Q.driver.FindIn(squadMember, By.Name, "dismiss_btn", true);
        }

        public static InputField input_squadCreateName
        {
            get
            {
                InputField result = null;
                // Null unless the create popup holds squadname_input with an InputField.
                GameObject gameObject = Q.driver.FindIn(FleetHubTestObject.obj_squadCreatePopup, By.Name, "squadname_input", false);
                if (gameObject != null)
                {
                    result = gameObject.GetComponent<InputField>();
                }
                return result;
            }
        }

        public static TextMeshProUGUI gui_squadNameAvailability
        {
            get
            {
                return null;
            }
        }

        public static GameObject button_checkSquadNameAvailability
        {
            get
            {
                // Searches only within obj_squadCreatePopup, so it finds nothing while that popup
                // is closed.
                return Q.driver.FindIn(FleetHubTestObject.obj_squadCreatePopup, By.Name, "check_avail_btn", true);
            }
        }

        public static GameObject button_squadCreate_EnrollmentState_rightOptionArrow
        {
            get
            {
                return Q.driver.FindIn(FleetHubTestObject.obj_squadCreatePopup, By.Name, "btn_squad_enrollment_rightButton", true);
            }
        }

        public static GameObject button_squadCreate_EnrollmentState_leftOptionArrow
        {
            get
            {
                return Q.driver.FindIn(FleetHubTestObject.obj_squadCreatePopup, By.Name, "btn_squad_enrollment_leftButton", true);
            }
        }

        public static GameObject button_saveNewSquad
        {
            get
            {
                // create_btn is looked up inside the creation popup only.
                return Q.driver.FindIn(FleetHubTestObject.obj_squadCreatePopup, By.Name, "create_btn", true);
            }
        }

        /// <summary>
        /// Root for the squad management lookups below, found by name anywhere under the panel.
        /// </summary>
        public static GameObject obj_squadManagePopup
        {
            get
            {
                return Q.driver.FindIn(FleetHubTestObject.primary, By.Name, "squad_manage_popup", false);
            }
        }

        public static GameObject button_closeManageSquadronPopup
        {
            get
            {
                // The name btn_close also appears in the add-member popup; scoping to the manage
                // popup picks this popup's close button.
                return Q.driver.FindIn(FleetHubTestObject.obj_squadManagePopup, By.Name, "btn_close", true);
            }
        }

        public static GameObject obj_squadAddMemberPopup
        {
            get
            {
                // Root for the invite option list and the close button that follow.
                return Q.driver.FindIn(FleetHubTestObject.primary, By.Name, "squadron_addMember_popup", false);
            }
        }

        public static List<GameObject> buttons_squadInviteOptionList
        {
            get
            {
                // Returns every fleet_addMember_add_btn in the popup, one per candidate shown, in
                // the order Q.driver.FindAllIn returns them.
                return Q.driver.FindAllIn(FleetHubTestObject.obj_squadAddMemberPopup, By.Name, "fleet_addMember_add_btn", true);
            }
        }

        public static GameObject button_closeAddMemberPopup
        {
            get
            {
                return Q.driver.FindIn(FleetHubTestObject.obj_squadAddMemberPopup, By.Name, "btn_close", true);
            }
        }

        public static FleetSquadModuleManage module_squadManageModule
        {
            get
            {
                return null;
            }
        }

        public static Button button_manageSquad
        {
            get
            {
                // Both this and button_leaveSquad read their buttons from
                // module_squadManageModule.
                return FleetHubTestObject.module_squadManageModule.manageBtn;
            }
        }

        public static Button button_leaveSquad
        {
            get
            {
                return FleetHubTestObject.module_squadManageModule.leaveBtn;
            }
        }

        public static GameObject button_squadManage_EnrollmentState_rightOptionArrow
        {
            get
            {
                // These names match the fleet manage popup's arrows; which pair is found depends
                // solely on which popup is searched.
                return Q.driver.FindIn(FleetHubTestObject.obj_squadManagePopup, By.Name, "btn_fleet_enrollment_rightButton", true);
            }
        }

        public static GameObject button_squadManage_EnrollmentState_leftOptionArrow
        {
            get
            {
                return Q.driver.FindIn(FleetHubTestObject.obj_squadManagePopup, By.Name, "btn_fleet_enrollment_leftButton", true);
            }
        }

        public static GameObject button_squadManage_changeEnrollmentState
        {
            get
            {
                // Shares its object name with button_fleetManage_changeFleetEnrollmentStatus;
                // again the popup root decides which button is returned.
                return Q.driver.FindIn(FleetHubTestObject.obj_squadManagePopup, By.Name, "change_fleet_enrollment_btn", true);
            }
        }

        public static GameObject button_squad_invite
        {
            get
            {
                // Searches for invite_btn within the squad manage popup.
                return Q.driver.FindIn(FleetHubTestObject.obj_squadManagePopup, By.Name, "invite_btn", true);
            }
        }

        public static TextMeshProUGUI gui_squadName
        {
            get
            {
                return null;
            }
        }
	}
}
