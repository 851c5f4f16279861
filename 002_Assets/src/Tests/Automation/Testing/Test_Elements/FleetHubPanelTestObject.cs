/*
 * Gives automated UI tests named handles to the controls of the fleet hub panel, covering fleet
 * joining, creation and search, settings, member lists, invites, the message of the day and
 * squadron popups. Every accessor starts from primary, which asks UIMgr for the live FleetHubPanel
 * on each read, so nothing is cached and each value reflects the panel at that moment. Some
 * handles read fields of the panel or its modules directly, while others search the panel
 * hierarchy by object name through Q.driver, and many of those return null when the object is
 * missing. The list helpers filter rows by their label, visibility or name text before handing
 * back buttons or components.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TrilleonAutomation;
using TMPro;

namespace TrilleonAutomation
{
    /// <summary>
    /// Holds no instance state; the component exists only so steps can attach it to the automation
    /// master object, and every element accessor is static.
    /// </summary>
    public class FleetHubPanelTestObject : MonoBehaviour
    {
        /// <summary>
        /// Looks for an existing instance on AutomationMaster.StaticSelf and adds one only when
        /// none is found, so after the first read every later read returns that same component.
        /// </summary>
        public static FleetHubPanelTestObject steps
        {
            get
            {
                FleetHubPanelTestObject tempSteps = AutomationMaster.StaticSelf.GetComponent<FleetHubPanelTestObject>();
                if (tempSteps == null)
                {
                    return AutomationMaster.StaticSelf.AddComponent<FleetHubPanelTestObject>();
                }
                else
                {
                    return tempSteps;
                }
            }
        }


        /// <summary>
        /// Resolved anew on every access rather than stored, so the handles below follow whatever
        /// instance FindPanel reports at the moment of the call.
        /// </summary>
        public static FleetHubPanel primary { get { return UIMgr.Instance.FindPanel<FleetHubPanel>(); } }

        public static Button button_closeFleets
        {
            get
            {
                // The intro overlay has its own close button; when it is active, visible and
                // interactable it is returned, otherwise the regular panel close button is used.
                if (Q.driver.IsActiveVisibleAndInteractable(primary.closeIntroBtn)) { return primary.closeIntroBtn; }
                return primary.closeBtn;
            }
        }
        public static Button button_autoJoinFleet { get { return primary.autoJoinBtn; } }
        public static Button button_fleetJoinView { get { return primary.showFleetJoinStateBtn; } }
        /// <summary>
        /// Found by name in the panel hierarchy rather than through a panel field, so it comes back
        /// as a GameObject, not a Button.
        /// </summary>
        public static GameObject button_beginCreateFleet { get { return Q.driver.FindIn(primary, By.Name, "openCreate_btn"); } }

        public static Button button_leaveFleet { get { return primary.fleetSettingsModule.leaveBtn; } }


        public static InputField input_fleetSearch
        {
            get {

                InputField temp = null;
                // The same name is searched by input_inviteMember across the whole panel, and by
                // input_availableFleets_searchField within the create-and-join container only.
                GameObject tempObj = Q.driver.FindIn(primary, By.Name, "fleetsearch_input", false);
                // Yields null rather than calling GetComponent on a missing object when no match
                // is found.
                if (tempObj != null) { temp = tempObj.GetComponent<InputField>(); }

                return temp;
            }
        }

        public static string string_randomOpenFleetName {
            get {
                
                // Keeps rows that carry a FleetHubListBoxPrefab whose join label reads exactly
                // Join, picks one at random, and returns that row's fleet name text; rows labelled
                // Apply are left out.
                return objs_all_fleetJoinOptions.FindAll(x => x.GetComponent<FleetHubListBoxPrefab>() != null && x.GetComponent<FleetHubListBoxPrefab>().fleetJoinText.text == "Join").Random().GetComponent<FleetHubListBoxPrefab>().fleetNameTxt.text;
            }
        }



        public static Button button_searchInvitee { get { return primary.searchBtn; } }

        public static Button button_availableFleets_showSearch { get { return primary.createAndJoinContainer.GetComponent<FleetHubSearchableList>().showSearchGrpBtn; } }
        public static InputField input_availableFleets_searchField
        {
            get
            {
                // Scoped to the create-and-join container, so a field of the same name elsewhere
                // in the panel is not returned.
                GameObject tempObj = Q.driver.FindIn(primary.createAndJoinContainer, By.Name, "fleetsearch_input");

                if(tempObj == null)
                {
                    return null;
                }
                else
                {
                    return tempObj.GetComponent<InputField>();
                }
            }
        }

        /// <summary>
        /// Same kind of show-search button, but taken from the members list's
        /// FleetHubSearchableList rather than from the create-and-join container.
        /// </summary>
        public static Button button_members_showSearch { get { return primary.fleetHubSearchableList.GetComponent<FleetHubSearchableList>().showSearchGrpBtn; } }

        /// <summary>
        /// Each fleet row is an instantiated prefab, so rows are matched by the (Clone) suffix
        /// Unity appends to instantiated object names.
        /// </summary>
        public static List<GameObject> objs_all_fleetJoinOptions { get { return Q.driver.FindAllIn(primary, By.Name, "fleethub_list_box_prefab(Clone)"); } }
        public static List<Button> buttons_fleetJoin
        {
            get
            {
                List<GameObject> tempList = objs_all_fleetJoinOptions;
                List<Button> finalList = new List<Button>();

                for (int i = 0; i < tempList.Count; i++)
                {
                    FleetHubListBoxPrefab fleetJoinList = tempList[i].GetComponent<FleetHubListBoxPrefab>();

                    // Only rows whose label reads exactly Join count; for rows labelled Join,
                    // Apply, Join this returns two buttons, and buttons_fleetApply on the same
                    // rows returns one. Rows without the prefab component are skipped.
                    if (fleetJoinList != null && fleetJoinList.fleetJoinText.text == "Join")
                    {
                        finalList.Add(fleetJoinList.fleetJoinButton);
                    }
                }

                return finalList;
            }
        }
        /// <summary>
        /// Same walk as buttons_fleetJoin but selecting rows labelled Apply; both return the row's
        /// fleetJoinButton, so the label alone tells them apart.
        /// </summary>
        public static List<Button> buttons_fleetApply
        {
            get
            {
                List<GameObject> tempList = objs_all_fleetJoinOptions;
                List<Button> finalList = new List<Button>();

                for (int i = 0; i < tempList.Count; i++)
                {
                    FleetHubListBoxPrefab fleetJoinList = tempList[i].GetComponent<FleetHubListBoxPrefab>();

                    if (fleetJoinList != null && fleetJoinList.fleetJoinText.text == "Apply")
                    {
                        finalList.Add(fleetJoinList.fleetJoinButton);
                    }
                }

                return finalList;
            }
        }

        public static InputField input_fleetCreateName
        {
            get {

                InputField temp = null;
                GameObject tempObj = Q.driver.FindIn(primary, By.Name, "fleetname_input", false);
                if (tempObj != null) { temp = tempObj.GetComponent<InputField>(); }

                return temp;
            }
        }
        public static TextMeshProUGUI gui_fleetNameAvailable { get { return primary.fleetNameAvail; } }
        /// <summary>
        /// There are three enrollment flippers: this one belongs to fleet creation,
        /// gui_fleetEnrollmentState reads the management flipper, and
        /// gui_changeFleetEnrollmentStatus reads the settings module's flipper.
        /// </summary>
        public static TextMeshProUGUI gui_fleetEnrollmentStateText { get { return primary.fleetEnrollmentFlipper.CurrentValueTxt; } }
        public static Button button_fleetEnrollmentState_rightOptionArrow { get { return primary.fleetEnrollmentFlipper.rightBtn; } }
        public static Button button_fleetEnrollmentState_leftOptionArrow { get { return primary.fleetEnrollmentFlipper.leftBtn; } }

        public static Button button_createFleet { get { return primary.createFleetBtn; } }

        public static GameObject module_fleetSettings { get { return primary.fleetSettingsModule.gameObject; } }
        public static Button button_disbandFleet { get { return primary.fleetSettingsModule.disbandBtn; } }



        public static TextMeshProUGUI gui_fleetName { get { return primary.fleetName; } }
        public static TextMeshProUGUI gui_motdText { get { return primary.motdText; } }
        /// <summary>
        /// Always the regular close button, unlike button_closeFleets, which switches to the intro
        /// close button when that one is usable.
        /// </summary>
        public static Button button_close { get { return primary.closeBtn; } }
        public static GameObject button_back { get { return Q.driver.FindIn(primary, By.Name, "btn_back"); } }
        public static Button button_fleetManage { get { return primary.fleetMgmtBtn; } }
        public static TextMeshProUGUI gui_fleetEnrollmentState { get { return primary.mgmtEnrollmentFlipper.CurrentValueTxt; } }

        public static GameObject scroll_fleetModules { get { return Q.driver.FindIn(primary, By.Name, "scrollView_fleetModules", false); } }
        public static GameObject obj_fleetManagePopup { get { return Q.driver.FindIn(primary, By.Name, "fleet_manage_popup", false); } }

        /// <summary>
        /// Collects every instantiated member row, then keeps only those whose member_grp child is
        /// active, visible and interactable, so hidden rows are dropped before any name matching.
        /// </summary>
        public static List<GameObject> obj_fleetMembers { get { return Q.driver.FindAllIn(primary, By.Name, "memberActivity_prefab(Clone)", false).FindAll(x => Q.driver.IsActiveVisibleAndInteractable(Q.driver.FindIn(x, By.Name, "member_grp", false))); } }
        /// <summary>
        /// Matches the member_name_txt text exactly and case-sensitively; rows missing that child
        /// or its TextMeshProUGUI are skipped, every matching row is kept, and the result is
        /// converted through ToComponenentList to MemberActivityPrefab.
        /// </summary>
        public static List<MemberActivityPrefab> GetFleetMembersByName(string name) {
            return obj_fleetMembers.FindAll(x => Q.driver.FindIn(x, By.Name, "member_name_txt", false) != null && Q.driver.FindIn(x, By.Name, "member_name_txt", false).GetComponent<TextMeshProUGUI>() != null && Q.driver.FindIn(x, By.Name, "member_name_txt", false).GetComponent<TextMeshProUGUI>().text == name).ToComponenentList<MemberActivityPrefab>();
        }
        
        public static List<Button> GetFleetMemberButtons(string name = "") {
            // An empty or null name turns the name test off, so every visible row with a name text
            // is kept; otherwise only exact matches stay. The member_grp child of each kept row is
            // then looked up and converted to Button.
            List<GameObject> tempObjList = obj_fleetMembers.FindAll(x => Q.driver.FindIn(x, By.Name, "member_name_txt", false) != null && Q.driver.FindIn(x, By.Name, "member_name_txt", false).GetComponent<TextMeshProUGUI>() != null && (string.IsNullOrEmpty(name) ? true : Q.driver.FindIn(x, By.Name, "member_name_txt", false).GetComponent<TextMeshProUGUI>().text == name));
            return Q.driver.FindAllIn(tempObjList, By.Name, "member_grp", false).ToComponenentList<Button>();
            
        }

        public static Button button_fleetModify_EnrollmentState_rightOptionArrow { get { return primary.fleetSettingsModule.enrollmentFlipper.rightBtn; } }
        public static Button button_fleetModify_EnrollmentState_leftOptionArrow { get { return primary.fleetSettingsModule.enrollmentFlipper.leftBtn; } }
        public static TextMeshProUGUI gui_changeFleetEnrollmentStatus { get { return primary.fleetSettingsModule.enrollmentFlipper.CurrentValueTxt; } }

        public static Button button_saveChangesToFleetSettings { get { return primary.fleetSettingsModule.saveChangesBtn; } }
        public static GameObject obj_changesSaved { get { return primary.fleetSettingsModule.savedGrp; } }

        public static Button button_inviteFleetMember { get { return primary.fleetMemberActivityModule.inviteToFleetBtn; } }
        /// <summary>
        /// Invitable players are matched by their prefab clone name and converted to
        /// FleetHubListPlayerPrefab; the next accessor turns them back into GameObjects to search
        /// each for its invite_btn.
        /// </summary>
        public static List<FleetHubListPlayerPrefab> objs_fleetMemberInvitableOptions { get { return Q.driver.FindAllIn(primary, By.Name, "fleethub_list_player_invite_prefab(Clone)").ToComponenentList<FleetHubListPlayerPrefab>(); } }
        public static List<GameObject> buttons_fleetMemberInvitableOptions { get { return Q.driver.FindAllIn(objs_fleetMemberInvitableOptions.ToGameObjectList(), By.Name, "invite_btn"); } }
        /// <summary>
        /// Tabs are located by the names tab_1 and tab_2 inside the create-and-join container.
        /// </summary>
        public static GameObject toggle_suggestedFleets { get { return Q.driver.FindIn(primary.createAndJoinContainer, By.Name, "tab_1", false); } }
        public static GameObject toggle_invites { get { return Q.driver.FindIn(primary.createAndJoinContainer, By.Name, "tab_2", false); } }
        /// <summary>
        /// Takes one invitable row and returns the Button on its invite_btn child, or null when the
        /// row has no such child.
        /// </summary>
        public static Button GetButtonFromInvitableOption(GameObject obj) {
            GameObject tempObj = Q.driver.FindIn(obj, By.Name, "invite_btn", false);

            if(tempObj == null)
            {
                return null;
            }
            else
            {
                return tempObj.GetComponent<Button>();
            }
        }
        public static Button GetSpecificInvitee(string name)
        {
            // Searches every playerName_txt in the panel and takes the first whose text equals
            // name exactly; the Button is read from that same text object, and null comes back
            // when no name matches.
            List<GameObject> tempList = Q.driver.FindAllIn(primary, By.Name, "playerName_txt", false);
            GameObject tempObj = tempList.Find(x => x.GetComponent<TextMeshProUGUI>() != null && x.GetComponent<TextMeshProUGUI>().text == name);

            if(tempObj == null)
            {
                return null;
            }
            else
            {
                return tempObj.GetComponent<Button>();
            }
        }

        /// <summary>
        /// Two-step lookup: the group first, then its join_btn; a missing group yields null instead
        /// of searching inside null.
        /// </summary>
        public static GameObject button_joinSquad { get { GameObject tempObj = Q.driver.FindIn(primary, By.Name, "joinSqaudron_grp", false); return tempObj != null ? Q.driver.FindIn(tempObj, By.Name, "join_btn", false) : null; } }

        public static GameObject obj_fleetMemberInvitePopup { get { return Q.driver.FindIn(primary, By.Name, "fleet_inviteMember_popup", false); } }

        public static InputField input_inviteMember {
            get {

                // Same name that input_fleetSearch searches for, across the whole panel rather
                // than inside the invite popup.
                GameObject tempObj = Q.driver.FindIn(primary, By.Name, "fleetsearch_input", false);
                if (tempObj != null) { return tempObj.GetComponent<InputField>(); }

                return null;
            }
        }
        /// <summary>
        /// Searched inside the invite popup, so it depends on obj_fleetMemberInvitePopup being
        /// found first.
        /// </summary>
        public static GameObject button_inviteToFleet { get { return Q.driver.FindIn(obj_fleetMemberInvitePopup, By.Name, "fleet_inviteMember_add_btn"); } }
        public static TextMeshProUGUI gui_invitePlayerValidation {
            get {

                // Looks for the note text within the invite popup and hands back its
                // TextMeshProUGUI, or null when the note object is not there.
                GameObject tempObj = Q.driver.FindIn(obj_fleetMemberInvitePopup, By.Name, "fleet_inviteMember_note_txt");
                if (tempObj != null) { return tempObj.GetComponent<TextMeshProUGUI>(); }

                return null;
            }
        }
        public static Button button_closeInviteMemberPopup { get { return primary.fleetInviteMemberCloseBtn; } }

        public static Button button_editMotd { get { return primary.writeMOTDBtn; } }
        public static Button button_closeMessageOfTheDay { get { return primary.closeMotdBtn; } }
        public static Button button_saveMotd { get { return primary.submitMotdBtn; } }
        public static InputField input_motd
        {
            get
            {
                InputField temp = null;
                GameObject tempObj = Q.driver.FindIn(primary, By.Name, "motd_input", false);
                if (tempObj != null) { temp = tempObj.GetComponent<InputField>(); }

                return temp;
            }
        }

        public static GameObject obj_squadCreatePopup { get { return Q.driver.FindIn(primary, By.Name, "squad_create_popup", false); } }
        /// <summary>
        /// The create and manage squad buttons are each found by locating their group object in the
        /// panel and then the named button inside it, returning null if the group is absent.
        /// </summary>
        public static GameObject button_createSquad { get { GameObject tempObj = Q.driver.FindIn(primary, By.Name, "createSquadron_grp"); return tempObj != null ? Q.driver.FindIn(tempObj, By.Name, "create_btn") : null; } }
        public static GameObject button_manageSquad { get { GameObject tempObj = Q.driver.FindIn(primary, By.Name, "squadron_grp"); return tempObj != null ? Q.driver.FindIn(tempObj, By.Name, "manage_btn") : null; } }
        /// <summary>
        /// Finds squadron_grp, then squadName_txt inside it, and returns its TextMeshProUGUI; a
        /// missing group or text object gives null at either step.
        /// </summary>
        public static TextMeshProUGUI gui_squadName { get { GameObject tempObj = Q.driver.FindIn(primary, By.Name, "squadron_grp"); if (tempObj == null) { return null; } GameObject tempObj2 = Q.driver.FindIn(tempObj, By.Name, "squadName_txt"); return tempObj2 != null ? tempObj2.GetComponent<TextMeshProUGUI>() : null; } }
        /// <summary>
        /// Unlike button_saveNewSquad, which searches the popup by name for create_btn, this reads
        /// the create button field of the squadron create popup directly.
        /// </summary>
        public static Button button_confirmCreateSquad { get { return primary.squadronCreatePopup.createSquadBtn; } }
        /// <summary>
        /// Searches inside the squad member row passed in, so the caller supplies the row to act
        /// on.
        /// </summary>
        public static GameObject GetDismissButtonFromSquadMember(GameObject squadMember) { return Q.driver.FindIn(squadMember, By.Name, "dismiss_btn"); }
        public static InputField input_squadCreateName { get { return primary.squadronCreatePopup.squadCreateNameInputComp; } }
        public static TextMeshProUGUI gui_squadNameAvailability { get { return primary.squadronCreatePopup.squadNameAvail; } }
        /// <summary>
        /// The remaining squad-create controls are looked up by name inside obj_squadCreatePopup,
        /// so that popup must be found for them to resolve.
        /// </summary>
        public static GameObject button_checkSquadNameAvailability { get { return Q.driver.FindIn(obj_squadCreatePopup, By.Name, "check_avail_btn"); } }
        public static GameObject button_squadCreate_EnrollmentState_rightOptionArrow { get { return Q.driver.FindIn(obj_squadCreatePopup, By.Name, "btn_squad_enrollment_rightButton"); } }
        public static GameObject button_squadCreate_EnrollmentState_leftOptionArrow { get { return Q.driver.FindIn(obj_squadCreatePopup, By.Name, "btn_squad_enrollment_leftButton"); } }
        public static GameObject button_saveNewSquad { get { return Q.driver.FindIn(obj_squadCreatePopup, By.Name, "create_btn"); } }


        public static GameObject obj_squadManagePopup { get { return Q.driver.FindIn(primary, By.Name, "squad_manage_popup", false); } }
        /// <summary>
        /// Scoped to the manage popup; the add-member popup's own btn_close is found separately
        /// below.
        /// </summary>
        public static GameObject button_closeManageSquadronPopup { get { return Q.driver.FindIn(obj_squadManagePopup, By.Name, "btn_close"); } }


        public static GameObject obj_squadAddMemberPopup { get { return Q.driver.FindIn(primary, By.Name, "squadron_addMember_popup", false); } }
        /// <summary>
        /// Returns every fleet_addMember_add_btn object found inside the add-member popup.
        /// </summary>
        public static List<GameObject> buttons_squadInviteOptionList { get { return Q.driver.FindAllIn(obj_squadAddMemberPopup, By.Name, "fleet_addMember_add_btn"); } }
        public static GameObject button_closeAddMemberPopup { get { return Q.driver.FindIn(obj_squadAddMemberPopup, By.Name, "btn_close"); } }

        /// <summary>
        /// The manage popup's enrollment arrows are named with fleet_ prefixes, unlike the
        /// btn_squad_enrollment names used in the squad create popup.
        /// </summary>
        public static GameObject button_squadManage_EnrollmentState_rightOptionArrow { get { return Q.driver.FindIn(obj_squadManagePopup, By.Name, "btn_fleet_enrollment_rightButton"); } }
        public static GameObject button_squadManage_EnrollmentState_leftOptionArrow { get { return Q.driver.FindIn(obj_squadManagePopup, By.Name, "btn_fleet_enrollment_leftButton"); } }
        public static GameObject button_squadManage_changeEnrollmentState { get { return Q.driver.FindIn(obj_squadManagePopup, By.Name, "change_fleet_enrollment_btn"); } }

        public static GameObject button_squad_invite { get { return Q.driver.FindIn(obj_squadManagePopup, By.Name, "invite_btn"); } }
        public static Button button_leaveOrDisbandSquad { get { return primary.squadronSettingsPopup.leaveButton; } }
    }
}
