/*
 * Drives the game's Fleet and Squadron screens as coroutine tests through the automation driver
 * (Q.driver) and assertion helper (Q.assert). Every step is yielded through StartCoroutine, so
 * clicks, waits and checks run strictly in order across frames. Single-client tests join, search,
 * edit and leave fleets. The cooperative tests are grouped by BuddySystem attributes into Action,
 * Reaction and CounterReaction steps, and they pass fleet names and the buddy's name through
 * BuddyHandler. The utility coroutines at the end open or reset the fleet hub, create a fleet or
 * squad, leave the current fleet and accept mail invitations. CreateFleetOrSquadron writes the two
 * name fields, and the calling test reads them only after that coroutine has finished.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using TMPro;

namespace TrilleonAutomation
{
    [DependencyWeb("Player_Name_CanChange")]
    [AutomationClass]
    public class FleetTests : MonoBehaviour
    {
        #region Test Variables

        /// <summary>
        /// Caps the create loop in CreateFleetOrSquadron. The loop keeps going while tries &lt;=
        /// Max_Create_Tries and increments tries after each attempt, so at most four names are
        /// tried: tries 0, 1, 2 and 3, ending with tries = 4.
        /// </summary>
        int Max_Create_Tries = 3;
        /// <summary>
        /// Set by CreateFleetOrSquadron on each fleet attempt and compared against the displayed
        /// fleet name afterwards. Fleets_CanInvite and Fleets_Restricted_CanCreate send it to the
        /// other client, so it stays empty there if no fleet was created on this instance.
        /// </summary>
        string Newly_Created_Fleet_Name = string.Empty;
        /// <summary>
        /// The squad counterpart of Newly_Created_Fleet_Name. It is written and checked only by the
        /// squad branch of CreateFleetOrSquadron.
        /// </summary>
        string Newly_Created_Squad_Name = string.Empty;

        #endregion Test Variables
        #region Test Setup

        /// <summary>
        /// Puts the fleet hub in a known state before each test: opened if its primary object is
        /// not showing, or closed and reopened if it is.
        /// </summary>
        [SetUp]
        public IEnumerator SetUp()
        {
            // Below character level 9 the setup does nothing, and tests start from whatever screen
            // is current.
            if (Account.Instance.character.level >= 9)
            {
                if (!Q.driver.IsActiveVisibleAndInteractable(FleetHubPanelTestObject.primary, false))
                {
                    yield return StartCoroutine(OpenFleetMenuIfNotAlreadyOpen());
                }
                else
                {
                    yield return StartCoroutine(CloseAndReOpenFleetMenu());
                }
            }
        }
        #endregion Test Setup
        #region Fleet Tests

        /// <summary>
        /// Closes any open hub, reopens it from the HUD and uses auto join. Seeing the
        /// message-of-the-day text is taken as proof of landing in the fleet view, and the test
        /// then leaves the fleet so later tests start without one.
        /// </summary>
        [TestRunnerFlag(TestFlag.DisregardSetUpTest)]
        [TestRunnerFlag(TestFlag.DependencyNoSkip)]
        [Automation("FleetsAndSquadrons")]
        public IEnumerator Fleets_Existing_Open_CanJoinViewAndLeave()
        {
            // TryClick is given no failure message, unlike Click, and is used here because the hub
            // may or may not already be open.
            yield return StartCoroutine(Q.driver.TryClick(FleetHubPanelTestObject.button_closeFleets, 2f));
            yield return StartCoroutine(Q.driver.TryClick(HUDTestObject.button_fleets, 2f));
            yield return StartCoroutine(Q.driver.Click(FleetHubPanelTestObject.button_autoJoinFleet, "Fleet auto join button did not appear when viewing Fleet menu.", 20f));
            yield return StartCoroutine(Q.driver.Click(ConfirmationPopupPanelTestObject.button_small_confirm, "Confirm auto join.", 20f));
            // The fixed 2-second real-time wait gives the join time to complete before the view is
            // checked.
            yield return StartCoroutine(Q.driver.WaitRealTime(2f));
            Q.assert.IsActiveVisibleAndInteractable(FleetHubPanelTestObject.gui_motdText, "Joining Fleet did not direct the player to Fleet view menu.");
            yield return StartCoroutine(LeaveCurrentFleet());
        }
        /// <summary>
        /// Searches the join list by an existing fleet's name and expects at least one result. The
        /// Ignore attribute keeps it out of normal runs.
        /// </summary>
        [Automation("FleetsAndSquadrons")]
        [TestRunnerFlag(TestFlag.DependencyNoSkip)]
        [Ignore("Requires an update to logic so that if there are no recent fleets, a random selection is rendered.")]
        public IEnumerator Fleets_JoinView_CanSearch()
        {
            yield return StartCoroutine(CloseAndReOpenFleetMenu());


            // A visible leave button means the player is already in a fleet, so that membership is
            // dropped before the join list is used.
            if (Q.driver.IsActiveVisibleAndInteractable(FleetHubPanelTestObject.button_leaveFleet, false))
            {
                yield return StartCoroutine(LeaveCurrentFleet());
            }

            // Polls once per second while no join button exists. The loop runs for waitTries 0
            // through 10, which is 11 one-second waits, so it gives up with waitTries = 11 and
            // fails.
            int waitTries = 0;
            while (!FleetHubPanelTestObject.buttons_fleetJoin.Any() && waitTries <= 10)
            {
                yield return StartCoroutine(Q.driver.WaitRealTime(1f));
                waitTries++;
            }
            if (waitTries > 10)
            {
                Q.assert.Fail("The number of Fleets before searching should be greater than zero");
            }

            // Search terms containing "%" or a space are rejected. The loop rereads
            // string_randomOpenFleetName and relies on it yielding another name, with up to 11
            // rereads before tries drops below zero.
            string fleet_name = FleetHubPanelTestObject.string_randomOpenFleetName;
            int fleet_name_tries = 10;

            while ((fleet_name.Contains("%") || fleet_name.Contains(" ")) && fleet_name_tries >= 0)
            {
                fleet_name = FleetHubPanelTestObject.string_randomOpenFleetName;
                fleet_name_tries--;
            }

            if (fleet_name_tries < 0)
            {
                Q.assert.Fail("Ran out of tries finding a Fleet name that could be used to search.");
            }

            yield return StartCoroutine(Q.driver.Click(FleetHubPanelTestObject.button_availableFleets_showSearch, "Select button to reveal search input.", 20f));

            // The name is typed into the search field, and the button clicked next submits the
            // search.
            Q.driver.SendKeys(FleetHubPanelTestObject.input_fleetSearch, fleet_name);

            yield return StartCoroutine(Q.driver.Click(FleetHubPanelTestObject.button_searchInvitee, "Select button to reveal search input.", 20f));

            // The same 11-second polling pattern, here waiting for at least one join option to
            // come back from the search.
            waitTries = 0;
            while (FleetHubPanelTestObject.objs_all_fleetJoinOptions.Count < 1 && waitTries <= 10)
            {
                yield return StartCoroutine(Q.driver.WaitRealTime(1f));
                waitTries++;
            }
            if (waitTries > 10)
            {
                Q.assert.Fail(string.Format("No Fleet join options appeared when searching for a known fleet \"{0}\"", fleet_name));
            }

            // Clears the search field and submits again so the list is reset for later tests.
            Q.driver.SendKeys(FleetHubPanelTestObject.input_fleetSearch, string.Empty);

            yield return StartCoroutine(Q.driver.Click(FleetHubPanelTestObject.button_searchInvitee, "Requested object could not be found", 20f));
        }

        /// <summary>
        /// Checks that every listed joinable fleet shows a name, a join or apply button and a
        /// member count. This test is also excluded by Ignore.
        /// </summary>
        [Automation("FleetsAndSquadrons")]
        [TestRunnerFlag(TestFlag.DependencyNoSkip)]
        [Ignore("Requires an update to logic so that if there are no recent fleets, a random selection is rendered.")]
        public IEnumerator Fleets_JoinView_AvailableFleetsShowExpectedDetails()
        {
            yield return StartCoroutine(CloseAndReOpenFleetMenu());

            // Waits up to 11 seconds for the join list to fill before any row is inspected.
            int waitTries = 0;
            while (FleetHubPanelTestObject.objs_all_fleetJoinOptions.Count < 1 && waitTries <= 10)
            {
                yield return StartCoroutine(Q.driver.WaitRealTime(1f));
                waitTries++;
            }
            if (waitTries > 10)
            {
                Q.assert.Fail("The number of Fleets before searching should be greater than zero");
            }

            List<GameObject> joinPrefabs = FleetHubPanelTestObject.objs_all_fleetJoinOptions;
            for (int jp = 0; jp < joinPrefabs.Count; jp++)
            {
                // Child objects are found by their hierarchy names inside each join prefab. A
                // renamed child shows up as a null here and as a failed assertion below.
                GameObject fleetName = Q.driver.FindIn(joinPrefabs[jp], By.Name, "fleetName_txt", true);
                string fleetNameText = string.Empty;
                // fleetNameText stays empty if either the child or its TextMeshProUGUI component
                // is missing, and the assertion that follows catches both cases the same way.
                if (fleetName != null)
                {
                    TextMeshProUGUI guitext = fleetName.GetComponent<TextMeshProUGUI>();
                    if (guitext != null)
                    {
                        fleetNameText = guitext.text;
                    }
                }
                Q.assert.IsTrue(!string.IsNullOrEmpty(fleetNameText), "Fleet name for joinable fleet could not be found");

                GameObject joinButton = Q.driver.FindIn(joinPrefabs[jp], By.Name, "join_fleet_btn", true);
                GameObject fleetMemberCount = Q.driver.FindIn(joinPrefabs[jp], By.Name, "fleet_list_members_txt", true);

                Q.assert.NotNull(joinButton, string.Format("The Join Fleet option lacks a Join/Apply button. Fleet Name: {0}", fleetNameText));
                Q.assert.NotNull(fleetMemberCount, string.Format("The Join Fleet option lacks a member count. Fleet Name: {0}", fleetNameText));

            }

            yield return null;
        }

        /// <summary>
        /// Edits the message of the day twice with the same random text. The first pass closes
        /// without saving and expects no change. The second pass saves and expects the new text.
        /// </summary>
        [Automation("FleetsAndSquadrons")]
        [TestRunnerFlag(TestFlag.DependencyNoSkip)]
        public IEnumerator Fleets_MessageOfTheDay_CanModify()
        {
            // With no fleet name showing, the player is taken to have no fleet, and an open fleet
            // is created (isFleet true, isOpen true) so there is a message to edit.
            if (!Q.driver.IsActiveVisibleAndInteractable(FleetHubPanelTestObject.gui_fleetName, false))
            {
                yield return StartCoroutine(CreateFleetOrSquadron(true, true));
            }

            // Generated once and reused in both passes. If the first pass's check passes, the
            // saved text in the second pass can only have come from the save.
            string randomText = Q.help.RandomTitleString(10, true);

            for (int i = 0; i < 2; i++)
            {
                yield return StartCoroutine(Q.driver.Click(FleetHubPanelTestObject.button_editMotd, "Cannot find button to edit message of the day.", 20f));

                Q.driver.SendKeys(FleetHubPanelTestObject.input_motd, randomText);

                yield return StartCoroutine(Q.driver.WaitRealTime(2f));


                if (i == 0)
                {
                    //Close and reopen the popup without committing the Message of the day. 
                    yield return StartCoroutine(Q.driver.Click(FleetHubPanelTestObject.button_closeMessageOfTheDay, "Cannot close the Message of the Day.", 20f));

                    yield return StartCoroutine(Q.driver.WaitRealTime(2f));

                    // Run while the unsaved text was just typed and discarded, so any match here
                    // would mean closing the popup committed it.
                    Q.assert.IsTrue(!FleetHubPanelTestObject.gui_motdText.text.Contains(randomText), "Message of the Day text was changed simply by entering it and closing the popup panel without submitting.");
                }
                else
                {
                    //Set the Message of the day the usual way. 
                    yield return StartCoroutine(Q.driver.Click(FleetHubPanelTestObject.button_saveMotd, "Cannot save a new Message of the Day.", 20f));
                    yield return StartCoroutine(Q.driver.WaitRealTime(2f));

                    Q.assert.IsTrue(FleetHubPanelTestObject.gui_motdText.text.Contains(randomText), string.Format("Message of the day could not be updated for Fleet \"{0}\".", randomText, FleetHubPanelTestObject.gui_fleetName.text));
                }
            }

            yield return StartCoroutine(Q.driver.WaitRealTime(1f));
            
            // A final exact comparison, stricter than the Contains checks inside the loop, made
            // after one more second of waiting.
            Q.assert.IsTrue(FleetHubPanelTestObject.gui_motdText.text == randomText, "Message of the day does not match the input message.");

            yield return null;
        }

        /// <summary>
        /// Cycles the fleet's enrollment status through all three values. Each value must be seen
        /// exactly once, and every change is saved and the hub reopened in between.
        /// </summary>
        [Automation("FleetsAndSquadrons")]
        [TestRunnerFlag(TestFlag.DependencyNoSkip)]
        public IEnumerator Fleets_EnrollmentStatus_CanModify()
        {
            // A visible create-fleet button means the player has no fleet, so an open fleet is
            // created first.
            if (Q.driver.IsActiveVisibleAndInteractable(FleetHubPanelTestObject.button_beginCreateFleet, false))
            {
                yield return StartCoroutine(CreateFleetOrSquadron(true, true));
            }
            
            List<string> fleetEnrollmentOptions = new List<string> { "Open", "Restricted", "Closed" };
            // The count is captured before the loop because Remove shrinks the list on each pass.
            // Looping on fleetEnrollmentOptions.Count instead would stop after two passes: i = 0
            // with count 3, i = 1 with count 2, then i = 2 is not less than 1.
            var initialOptionCount = fleetEnrollmentOptions.Count;

            for (int i = 0; i < initialOptionCount; i++)
            {
                // Scrolls the fleet modules list on each pass before the enrollment text is read.
                yield return StartCoroutine(Q.driver.Scroll(FleetHubPanelTestObject.scroll_fleetModules, 1, false, 1f));


                // The current status must be one not yet seen. For example, starting at Open, the
                // passes see Open, Restricted and Closed, and a repeat would fail here because it
                // has already been removed.
                Q.assert.IsTrue(fleetEnrollmentOptions.Contains(FleetHubPanelTestObject.gui_changeFleetEnrollmentStatus.text), string.Format("Fleet status says \"{0}\", and the currently expected values are \"{1}\".", FleetHubPanelTestObject.gui_changeFleetEnrollmentStatus.text, string.Join(", ", fleetEnrollmentOptions.ToArray())));

                // Removing the seen value is what makes a repeated status fail on a later pass and
                // leaves the list empty after a full cycle.
                fleetEnrollmentOptions.Remove(FleetHubPanelTestObject.gui_changeFleetEnrollmentStatus.text);

                yield return StartCoroutine(Q.driver.Click(FleetHubPanelTestObject.button_fleetModify_EnrollmentState_rightOptionArrow, "Change Enrollment Status by selecting carousel arrow.", 20f));
                yield return StartCoroutine(Q.driver.Click(FleetHubPanelTestObject.button_saveChangesToFleetSettings, "Confirm change to Enrollment Status.", 20f));

                yield return StartCoroutine(Q.driver.WaitRealTime(1f));
                
                Q.assert.IsActiveVisibleAndInteractable(FleetHubPanelTestObject.obj_changesSaved, "Text appears alerting user that changes have been saved.");
                // Closing and reopening from the HUD makes the next pass read the status from a
                // freshly opened panel rather than from the one just edited.
                yield return StartCoroutine(Q.driver.Click(FleetHubPanelTestObject.button_close, "Cannot switch to Fleet tab.", 20f));
                yield return StartCoroutine(Q.driver.Click(HUDTestObject.button_fleets, "Cannot switch to Fleet Management tab.", 20f));

                yield return StartCoroutine(Q.driver.WaitRealTime(1f));
            }

            // An empty list after the loop confirms that all three statuses were shown.
            Q.assert.IsTrue(!fleetEnrollmentOptions.Any(), string.Format("Could not change fleet status to \"{0}\"", FleetHubPanelTestObject.gui_changeFleetEnrollmentStatus.text, string.Join(" ,", fleetEnrollmentOptions.ToArray())));

            yield return StartCoroutine(Q.driver.Click(FleetHubPanelTestObject.button_close, "Could not close Fleet Management popup."));

        }

        #endregion Fleet Tests
        #region Cooperative Fleet Tests

        /// <summary>
        /// The inviting side of the fleet invite flow. It creates a restricted fleet, searches for
        /// the buddy by name, invites every matching player and then shares the fleet name with the
        /// other client.
        /// </summary>
        [BuddySystem(Buddy.Action)]
        [BuddyCommand("LEAVE_ANY_ENROLLED_FLEET")]
        [Automation("FleetsAndSquadrons")]
        public IEnumerator Fleets_CanInvite()
        {

            // Any existing fleet is left first, because CreateFleetOrSquadron starts from the
            // create button of a player without a fleet.
            if (Q.driver.IsActiveVisibleAndInteractable(FleetHubPanelTestObject.button_leaveFleet, false))
            {
                yield return StartCoroutine(LeaveCurrentFleet());
            }

            // Default arguments create a fleet (isFleet true) whose enrollment is switched to
            // restricted (isOpen false).
            yield return StartCoroutine(CreateFleetOrSquadron());

            yield return StartCoroutine(Q.driver.Click(FleetHubPanelTestObject.button_inviteFleetMember, "Select Invite button to open invite popup.", 20f));
            yield return StartCoroutine(Q.driver.Click(FleetHubPanelTestObject.button_members_showSearch, "Select search icon to show search field.", 20f));

            // The search term is the buddy's name as supplied by BuddyHandler under
            // BUDDY_CAPTAIN_NAME.
            Q.driver.SendKeys(FleetHubPanelTestObject.input_inviteMember, BuddyHandler.GetValueFromBuddyTestDetails("BUDDY_CAPTAIN_NAME"));

            yield return StartCoroutine(Q.driver.Click(FleetHubPanelTestObject.button_searchInvitee, "Select search to find requested invitee.", 20f));

            int waitTries = 0;
            // waitMax of 30 allows 31 one-second polls before the test fails with waitTries = 31.
            int waitMax = 30;
            while (FleetHubPanelTestObject.objs_fleetMemberInvitableOptions.Count < 1 && waitTries <= waitMax)
            {
                yield return StartCoroutine(Q.driver.WaitRealTime(1f));
                waitTries++;
            }
            if (waitTries > waitMax)
            {
                Q.assert.Fail(string.Format("Player search of \"{0}\" failed to return any invitable players.", BuddyHandler.GetValueFromBuddyTestDetails("BUDDY_CAPTAIN_NAME")));
            }

            // Every search result gets an invite and a confirmation. The bound rereads the button
            // list on each pass, so rows that vanish after an invite shorten the loop.
            for (int x = 0; x < FleetHubPanelTestObject.buttons_fleetMemberInvitableOptions.Count; x++)
            {
                yield return StartCoroutine(Q.driver.Click(FleetHubPanelTestObject.buttons_fleetMemberInvitableOptions[x], "Select Invite button to open invite popup.", 20f));
                yield return StartCoroutine(Q.driver.Click(ConfirmationPopupPanelTestObject.button_small_confirm, "Confirm invite."));
            }


            waitTries = 0;
            waitMax = 30;
            // Polls while the invite buttons still report as visible. Their disappearance is taken
            // as proof that the invites were sent, with the same 31-poll limit.
            while (Q.driver.IsActiveVisibleAndInteractable(FleetHubPanelTestObject.buttons_fleetMemberInvitableOptions, true) && waitTries <= waitMax)
            {
                yield return StartCoroutine(Q.driver.WaitRealTime(1f));
                waitTries++;
            }
            if (waitTries > waitMax)
            {
                Q.assert.Fail("Invited player invite buttons should disappear after invite is successfully sent.");
            }

            yield return StartCoroutine(Q.driver.Click(FleetHubPanelTestObject.button_back, "Press back button."));
            yield return StartCoroutine(Q.driver.Click(FleetHubPanelTestObject.button_close, "Close Fleet Hub panel."));

            // The Reaction and CounterReaction tests on the buddy client read this under the key
            // Newly_Created_Fleet_Name.
            BuddyHandler.SendInfoForBuddyTests("Newly_Created_Fleet_Name", Newly_Created_Fleet_Name);
            yield return null;
        }
        /// <summary>
        /// Runs on the invited client. It opens the invites list, finds the invite whose fleet name
        /// matches the name shared by Fleets_CanInvite, and joins through it.
        /// </summary>
        [BuddySystem(Buddy.Reaction, "Fleets_CanInvite")]
        [Automation("FleetsAndSquadrons")]
        public IEnumerator Fleets_Invitee_CanJoin()
        {
            yield return StartCoroutine(CloseAndReOpenFleetMenu());

            // TryClick tolerates the invites toggle being absent. If the list never fills, the
            // polling loop below fails the test.
            yield return StartCoroutine(Q.driver.TryClick(FleetHubPanelTestObject.toggle_invites, 2f));
            string FleetName = BuddyHandler.GetValueFromBuddyTestDetails("Newly_Created_Fleet_Name");

            // Without a shared fleet name no invite can be matched, so the test is skipped rather
            // than failed.
            if (string.IsNullOrEmpty(FleetName))
            {
                Q.assert.Skip("Failed to receive Fleet name from primary buddy client.");
            }

            int waitTries = 0;
            int waitMax = 30;
            while (FleetHubPanelTestObject.objs_all_fleetJoinOptions.Count < 1 && waitTries <= waitMax)
            {
                yield return StartCoroutine(Q.driver.WaitRealTime(1f));
                waitTries++;
            }
            if (waitTries > waitMax)
            {
                Q.assert.Fail(string.Format("Did not receive invite from \"{0}\".", FleetName));
            }

            // Rows without a FleetHubListBoxPrefab component are filtered out before their
            // fleetNameTxt is read, so only real invite rows are compared by exact name.
            List<GameObject> match = FleetHubPanelTestObject.objs_all_fleetJoinOptions.FindAll(x => x.GetComponent<FleetHubListBoxPrefab>() != null && x.GetComponent<FleetHubListBoxPrefab>().fleetNameTxt.text == FleetName);

            Q.assert.IsTrue(match.Count == 1, string.Format("Expect invite to Fleet named \"{0}\", and invite shows Fleet name as \"{1}\".", FleetHubPanelTestObject.gui_fleetName.text, FleetName));

            // With no match there is nothing to click. With more than one, the first match is
            // joined.
            if (match.Any())
            {
                yield return StartCoroutine(Q.driver.Click(match.First().GetComponent<FleetHubListBoxPrefab>().fleetJoinButton, "Join Fleet by invitation.", 20f));
                yield return StartCoroutine(Q.driver.Click(ConfirmationPopupPanelTestObject.button_small_confirm, "Confirm join.", 20f));
            }

            yield return null;
        }
        /// <summary>
        /// Runs back on the inviting client after the buddy has joined. The fleet must then hold
        /// exactly two members, one of them named as the buddy.
        /// </summary>
        [Automation("FleetsAndSquadrons")]
        [BuddySystem(Buddy.CounterReaction, "Fleets_CanInvite")]
        public IEnumerator Fleets_Invitee_AppearsInFleetAfterAccepting()
        {
            string buddy = BuddyHandler.GetValueFromBuddyTestDetails("BUDDY_CAPTAIN_NAME");

            if (string.IsNullOrEmpty(buddy))
            {
                Q.assert.Skip("Failed to receive Fleet name from primary buddy client.");
            }
            // Reopening the hub makes the member list reflect the buddy's join rather than a list
            // rendered before it.
            yield return StartCoroutine(CloseAndReOpenFleetMenu());

            List<GameObject> members = FleetHubPanelTestObject.obj_fleetMembers;

            Q.assert.IsTrue(members.Count == 2, "Number of Fleet members should be 2.");
            Q.assert.IsTrue(FleetHubPanelTestObject.GetFleetMembersByName(buddy).Count == 1, string.Format("Expect member list to include invitee's name (\"{0}\").", buddy));


            yield return null;
        }
        /// <summary>
        /// Selects the buddy in the member list and checks the inspector's actions. It then
        /// promotes the buddy to "Officer" and demotes them back to "Member", reading the rank
        /// label after each step.
        /// </summary>
        [Automation("FleetsAndSquadrons")]
        [BuddySystem(Buddy.CounterReaction, "Fleets_CanInvite")]
        public IEnumerator Fleets_Invitee_CanBeModified()
        {
            string buddy = BuddyHandler.GetValueFromBuddyTestDetails("BUDDY_CAPTAIN_NAME");

            if (string.IsNullOrEmpty(buddy))
            {
                Q.assert.Skip("Failed to receive Fleet name from primary buddy client.");
            }

            // Both lookups take the first entry found for the buddy's name. The row supplies the
            // rank text, and the button opens the player inspector.
            MemberActivityPrefab inviteeObj = FleetHubPanelTestObject.GetFleetMembersByName(buddy).First();
            Button inviteeButton = FleetHubPanelTestObject.GetFleetMemberButtons(buddy).First();

            yield return StartCoroutine(Q.driver.Click(inviteeButton, "Select Fleet member.", 20f));

            Q.assert.IsActiveVisibleAndInteractable(PlayerInspectorPanelTestObject.button_addFriend, "Add Friend button should be visible in player inspector window.");
            Q.assert.IsActiveVisibleAndInteractable(PlayerInspectorPanelTestObject.button_block, "Block button should be visible in player inspector window.");
            Q.assert.IsActiveVisibleAndInteractable(PlayerInspectorPanelTestObject.button_mute, "Mute button should be visible in player inspector window.");

            // A missing row or an empty rank label both count as "no rank" for a freshly joined
            // member.
            Q.assert.IsTrue(inviteeObj == null || string.IsNullOrEmpty(inviteeObj.memberRankTxt.text), "Invitee should not have a rank.");

            yield return StartCoroutine(Q.driver.Click(PlayerInspectorPanelTestObject.button_promote, "Promote Fleet member.", 20f));
            // The one-second wait after promoting lets the rank label update before it is
            // compared. No such wait precedes the check after demoting.
            yield return StartCoroutine(Q.driver.WaitRealTime(1f));

            Q.assert.IsTrue(PlayerInspectorPanelTestObject.gui_currentRank.text == "Officer", "Promoted invitee should have a rank of \"Officer\".");

            yield return StartCoroutine(Q.driver.Click(PlayerInspectorPanelTestObject.button_demote, "Demote Fleet member.", 20f));

            Q.assert.IsTrue(PlayerInspectorPanelTestObject.gui_currentRank.text == "Member", "Invitee should not have a rank again after demotion.");


            yield return StartCoroutine(Q.driver.Click(PlayerInspectorPanelTestObject.button_close, "Close member inspector."));

            yield return null;
        }


        /// <summary>
        /// Starts the squad flow on the inviting client by creating a squad inside the current
        /// fleet and inviting the buddy to it from the member list.
        /// </summary>
        [BuddySystem(Buddy.Action)]
        [Automation("FleetsAndSquadrons")]
        public IEnumerator Fleets_Squad_CanCreateAndInvite()
        {
            string buddy = BuddyHandler.GetValueFromBuddyTestDetails("BUDDY_CAPTAIN_NAME");

            if (string.IsNullOrEmpty(buddy))
            {
                Q.assert.Skip("Failed to receive Fleet name from primary buddy client.");
            }
            // isFleet false takes the squad branch of CreateFleetOrSquadron, which names the squad
            // and confirms it but never touches enrollment.
            yield return StartCoroutine(CreateFleetOrSquadron(false));

            List<MemberActivityPrefab> match = FleetHubPanelTestObject.GetFleetMembersByName(buddy);

            if (match.Any())
            {
                yield return StartCoroutine(Q.driver.Click(match.First().inviteToSquadBtn, "Select Buddy's invite to squad button.", 20f));
                // TryClick is used because the confirmation popup may not appear for a squad
                // invite, and its absence does not fail the test.
                yield return StartCoroutine(Q.driver.TryClick(ConfirmationPopupPanelTestObject.button_small_confirm, 2f));
            }
            else
            {
                Q.assert.Fail("Could not find Buddy in fleet.");
            }


            yield return null;
        }

        /// <summary>
        /// Runs on the buddy client. It accepts the squad invitation from mail, checks that the
        /// join and create squad buttons disappear, then leaves the squad and checks that both
        /// buttons come back.
        /// </summary>
        [BuddySystem(Buddy.Reaction, "Fleets_Squad_CanCreateAndInvite")]
        [Automation("FleetsAndSquadrons")]
        public IEnumerator Fleets_SquadronInvitation_CanJoin()
        {
            // The fleet hub is closed first, because the mail screen is reached through the HUD
            // menu.
            yield return StartCoroutine(Q.driver.TryClick(FleetHubPanelTestObject.button_closeFleets, 2f));
            yield return StartCoroutine(AcceptInviteFromMail("New Squadron Membership Invitation"));

            yield return StartCoroutine(OpenFleetMenuIfNotAlreadyOpen());

            // The extra true argument is used throughout for the "should not be visible" checks.
            // Both buttons are expected gone while the player belongs to a squad.
            Q.assert.IsActiveVisibleAndInteractable(FleetHubPanelTestObject.button_joinSquad, "Squad join button should not be visible after joining squad.", true);
            Q.assert.IsActiveVisibleAndInteractable(FleetHubPanelTestObject.button_createSquad, "Squad create button should not be visible after joining squad.", true);

            yield return StartCoroutine(Q.driver.Click(FleetHubPanelTestObject.button_manageSquad, "Select squad management button."));
            // The same leaveOrDisband button leaves the squad here, and in
            // Fleets_Squadron_CanDisband it disbands the squad.
            yield return StartCoroutine(Q.driver.Click(FleetHubPanelTestObject.button_leaveOrDisbandSquad, "Select leave squad button."));
            yield return StartCoroutine(Q.driver.Click(ConfirmationPopupPanelTestObject.button_small_confirm, "Confirm leave squad."));

            // One second is allowed for the hub to redraw before the two buttons are expected
            // back.
            yield return StartCoroutine(Q.driver.WaitRealTime(1f));

            Q.assert.IsActiveVisibleAndInteractable(FleetHubPanelTestObject.button_joinSquad, "Squad join button should be visible after leaving squad.");
            Q.assert.IsActiveVisibleAndInteractable(FleetHubPanelTestObject.button_createSquad, "Squad create button should be visible after leaving squad.");

            yield return null;
        }

        /// <summary>
        /// An alternative Reaction that joins the squad directly through the hub's join button
        /// instead of through the mail invitation.
        /// </summary>
        [Automation("FleetsAndSquadrons")]
        [BuddySystem(Buddy.Reaction, "Fleets_Squad_CanCreateAndInvite")]
        public IEnumerator Fleets_OpenSquadron_CanJoin()
        {
            yield return StartCoroutine(OpenFleetMenuIfNotAlreadyOpen());

            yield return StartCoroutine(Q.driver.Click(FleetHubPanelTestObject.button_joinSquad, "Select join button to join squad.", 20f));

            yield return StartCoroutine(Q.driver.Click(ConfirmationPopupPanelTestObject.button_small_confirm, "Confirm join squad.", 20f));

            Q.assert.IsActiveVisibleAndInteractable(FleetHubPanelTestObject.button_joinSquad, "Squad join button should not be visible after joining squad.", true);
            Q.assert.IsActiveVisibleAndInteractable(FleetHubPanelTestObject.button_createSquad, "Squad create button should not be visible after joining squad.", true);

            yield return null;
        }

        /// <summary>
        /// Runs on the squad creator. It removes the buddy from the squad through the player
        /// inspector and checks that the squad-related actions (dismiss, promote, demote) are then
        /// gone from the inspector.
        /// </summary>
        [BuddySystem(Buddy.CounterReaction, "Fleets_Squad_CanCreateAndInvite")]
        [Automation("FleetsAndSquadrons")]
        public IEnumerator Fleets_Squadron_CanKickMember()
        {
            string buddy = BuddyHandler.GetValueFromBuddyTestDetails("BUDDY_CAPTAIN_NAME");

            if (string.IsNullOrEmpty(buddy))
            {
                Q.assert.Skip("Failed to receive Fleet name from primary buddy client.");
            }


            Button inviteeButton = FleetHubPanelTestObject.GetFleetMemberButtons(buddy).First();

            yield return StartCoroutine(Q.driver.Click(inviteeButton, "Select Fleet member.", 20f));
            yield return StartCoroutine(Q.driver.Click(PlayerInspectorPanelTestObject.button_dismissSquad, "Dismiss Squad member.", 20f));

            yield return StartCoroutine(Q.driver.Click(ConfirmationPopupPanelTestObject.button_small_confirm, "Confirm dismissal.", 20f));

            // The one-second wait lets the inspector drop the squad actions before their absence
            // is asserted.
            yield return StartCoroutine(Q.driver.WaitRealTime(1f));

            Q.assert.IsActiveVisibleAndInteractable(PlayerInspectorPanelTestObject.button_dismissSquad, "Dismiss button should no longer be visible.", true);
            Q.assert.IsActiveVisibleAndInteractable(PlayerInspectorPanelTestObject.button_promote, "Promote button should no longer be visible.", true);
            Q.assert.IsActiveVisibleAndInteractable(PlayerInspectorPanelTestObject.button_demote, "Demote button should no longer be visible.", true);

            yield return StartCoroutine(Q.driver.Click(PlayerInspectorPanelTestObject.button_close, "Close player inspector window.", 20f));

        }
        /// <summary>
        /// Runs on the squad creator. It waits for the manage squad button to exist, then disbands
        /// the squad through the same leave-or-disband button and a confirmation.
        /// </summary>
        [BuddySystem(Buddy.CounterReaction, "Fleets_Squad_CanCreateAndInvite")]
        [Automation("FleetsAndSquadrons")]
        public IEnumerator Fleets_Squadron_CanDisband()
        {
            int waitTries = 0;
            int waitMax = 30;

            // Polls while the button reference is null, up to 31 one-second waits, because the
            // member list and squad controls render some time after the panel opens.
            while (FleetHubPanelTestObject.button_manageSquad == null && waitTries <= waitMax)
            {
                yield return StartCoroutine(Q.driver.WaitRealTime(1f));
                waitTries++;
            }
            if (waitTries > waitMax)
            {
                Q.assert.Fail("Member list and Squadron option(s) did not render in a reasonable amount of time after openning the Fleet panel.");
            }

            yield return StartCoroutine(Q.driver.Click(FleetHubPanelTestObject.button_manageSquad, "Select manage squad button.", 20f));
            yield return StartCoroutine(Q.driver.Click(FleetHubPanelTestObject.button_leaveOrDisbandSquad, "Select disband squad button.", 20f));
            yield return StartCoroutine(Q.driver.Click(ConfirmationPopupPanelTestObject.button_small_confirm, "Confirm dismissal of squad.", 20f));
        }
        /// <summary>
        /// Runs on the fleet creator. It dismisses the buddy from the fleet through the inspector
        /// and expects the member count to drop to one.
        /// </summary>
        [BuddySystem(Buddy.CounterReaction, "Fleets_Squad_CanCreateAndInvite")]
        [Automation("FleetsAndSquadrons")]
        public IEnumerator Fleets_Invitee_CanKick()
        {
            string buddy = BuddyHandler.GetValueFromBuddyTestDetails("BUDDY_CAPTAIN_NAME");

            if (string.IsNullOrEmpty(buddy))
            {
                Q.assert.Skip("Failed to receive Fleet name from primary buddy client.");
            }

            Button inviteeButton = FleetHubPanelTestObject.GetFleetMemberButtons(buddy).First();

            yield return StartCoroutine(Q.driver.Click(inviteeButton, "Select Fleet member.", 20f));
            yield return StartCoroutine(Q.driver.Click(PlayerInspectorPanelTestObject.button_dismissFleet, "Dismiss Fleet member.", 20f));

            yield return StartCoroutine(Q.driver.Click(ConfirmationPopupPanelTestObject.button_small_confirm, "Confirm dismissal of Fleet member.", 20f));

            yield return StartCoroutine(Q.driver.Click(PlayerInspectorPanelTestObject.button_close, "Close player inspector window.", 20f));

            // The count of one assumes the fleet held exactly the creator and the buddy before the
            // dismissal, as Fleets_Invitee_AppearsInFleetAfterAccepting checks.
            Q.assert.IsTrue(FleetHubPanelTestObject.obj_fleetMembers.Count == 1, "Number of Fleet members should be 1 after dismissing invitee.");


            yield return null;
        }

        /// <summary>
        /// The creating side of the restricted-fleet flow. It leaves any current fleet, creates a
        /// restricted fleet and shares its name under RESTRICTED_FLEET_NAME.
        /// </summary>
        [BuddyCommand("LEAVE_ANY_ENROLLED_FLEET")]
        [BuddySystem(Buddy.Action)]
        [Automation("FleetsAndSquadrons")]
        public IEnumerator Fleets_Restricted_CanCreate()
        {
            // A visible fleet name means the player is in a fleet, and that membership is dropped
            // first.
            if (Q.driver.IsActiveVisibleAndInteractable(FleetHubPanelTestObject.gui_fleetName, false))
            {
                yield return StartCoroutine(LeaveCurrentFleet());
            }

            yield return StartCoroutine(CloseAndReOpenFleetMenu());
            

            // Default arguments give a fleet set to restricted enrollment, so joiners have to
            // apply rather than join directly.
            yield return StartCoroutine(CreateFleetOrSquadron());

            BuddyHandler.SendInfoForBuddyTests("RESTRICTED_FLEET_NAME", Newly_Created_Fleet_Name);

            yield return null;
        }

        /// <summary>
        /// Runs on the buddy client. It searches the available fleets for the shared restricted
        /// fleet name and applies to every row whose displayed name matches exactly.
        /// </summary>
        [Automation("FleetsAndSquadrons")]
        [BuddySystem(Buddy.Reaction, "Fleets_Restricted_CanCreate")]
        public IEnumerator Fleets_Restricted_CanApply()
        {
            string fleetName = BuddyHandler.GetValueFromBuddyTestDetails("RESTRICTED_FLEET_NAME");

            if (string.IsNullOrEmpty(fleetName))
            {
                Q.assert.Skip("Failed to receive \"Restricted\" Fleet name from primary buddy client.");
            }
            yield return  StartCoroutine(CloseAndReOpenFleetMenu());

            yield return StartCoroutine(Q.driver.Click(FleetHubPanelTestObject.button_availableFleets_showSearch, "Select search button.", 20f));
            // Only text is entered here, with no search button click. The polling that follows
            // waits for any join option to be listed.
            Q.driver.SendKeys(FleetHubPanelTestObject.input_availableFleets_searchField, fleetName); 
            
            int waitTries = 0;
            while (!FleetHubPanelTestObject.objs_all_fleetJoinOptions.Any() && waitTries <= 10)
            {
                yield return StartCoroutine(Q.driver.WaitRealTime(1f));
                waitTries++;
            }
            if (waitTries > 10)
            {
                Q.assert.Fail("The number of Fleets before searching should be greater than zero");
            }

            // applied records whether any row matched. The loop does not stop at the first match,
            // so each row showing the exact name gets a join click and a confirmation.
            bool applied = false;
            List<GameObject> joinPrefabs = FleetHubPanelTestObject.objs_all_fleetJoinOptions;
            for (int jp = 0; jp < joinPrefabs.Count; jp++)
            {
                GameObject fleetNameText = Q.driver.FindIn(joinPrefabs[jp], By.Name, "fleetName_txt", true);
                // Rows are matched by exact text of their fleetName_txt child, and rows missing
                // that child or its TextMeshProUGUI component are skipped.
                if (fleetNameText != null && fleetNameText.GetComponent<TextMeshProUGUI>() != null && fleetNameText.GetComponent<TextMeshProUGUI>().text == fleetName)
                {
                    applied = true;
                    yield return StartCoroutine(Q.driver.Click(Q.driver.FindIn(joinPrefabs[jp], By.Name, "join_fleet_btn", true), "Requested object could not be found", 20f));
                    yield return StartCoroutine(Q.driver.Click(ConfirmationPopupPanelTestObject.button_small_confirm, "Select confirm join button.", 20f));
                }
            }

            if (!applied)
            {
                Q.assert.Fail("Failed to locate and join the primary Buddy's \"Restricted\" Fleet after searching for it by name.");
            }

            yield return null;
        }

        /// <summary>
        /// Runs on the restricted fleet's creator. It accepts the buddy's transfer request from
        /// mail, then expects the fleet to hold two members, including the buddy.
        /// </summary>
        [Automation("FleetsAndSquadrons")]
        [BuddySystem(Buddy.CounterReaction, "Fleets_Restricted_CanCreate")]
        public IEnumerator Fleets_Restricted_Request_CanAccept()
        {
            yield return StartCoroutine(Q.driver.TryClick(FleetHubPanelTestObject.button_closeFleets, 2f));

             string buddy = BuddyHandler.GetValueFromBuddyTestDetails("BUDDY_CAPTAIN_NAME");

            if (string.IsNullOrEmpty(buddy))
            {
                Q.assert.Skip("Failed to receive Fleet name from primary buddy client.");
            }
            // The mail item is chosen by its title, so the request must arrive with exactly this
            // title for the click to find it.
            yield return StartCoroutine(AcceptInviteFromMail("New Transfer Request to Fleet"));


            yield return  StartCoroutine(OpenFleetMenuIfNotAlreadyOpen());

            List<GameObject> members = FleetHubPanelTestObject.obj_fleetMembers;

            // These checks read the member list straight after reopening the hub, so they rely on
            // the accepted request already being shown there.
            Q.assert.IsTrue(members.Count == 2, "Number of Fleet members should be 2.");
            Q.assert.IsTrue(FleetHubPanelTestObject.GetFleetMembersByName(buddy).Count == 1, string.Format("Expect member list to include invitee's name (\"{0}\").", buddy));


            yield return null;
        }
        #endregion Cooperative Fleet Tests


        #region Utility

        /// <summary>
        /// Opens the fleet hub panel on the Fleet List Menu if not already on it.
        /// </summary>
        public IEnumerator OpenFleetMenuIfNotAlreadyOpen()
        {
            // Each click is a TryClick, so a missing button does not fail the caller. The
            // 30-second WaitForPanel in between is the step that requires the fleet hub to
            // actually appear.
            yield return StartCoroutine(Q.driver.TryClick(HUDTestObject.button_fleets, 2f));
            yield return StartCoroutine(Q.game.WaitForPanel(typeof(FleetHubPanel), 30f));
            yield return StartCoroutine(Q.driver.TryClick(FleetHubPanelTestObject.button_fleetJoinView, 2f));
        }

        /// <summary>
        /// Closes and then opens the fleet hub panel on the Fleet List Menu.
        /// </summary>
        public IEnumerator CloseAndReOpenFleetMenu()
        {
            // Unlike OpenFleetMenuIfNotAlreadyOpen, there is no wait for the panel here, and every
            // step is a TryClick that tolerates a missing button.
            yield return StartCoroutine(Q.driver.TryClick(FleetHubPanelTestObject.button_closeFleets, 2f));

            yield return StartCoroutine(Q.driver.TryClick(HUDTestObject.button_fleets, 2f));

            yield return StartCoroutine(Q.driver.TryClick(FleetHubPanelTestObject.button_fleetJoinView, 2f));
        }
        /// <summary>
        /// Creates a fleet or a squad under a random name and retries with a new name while the UI
        /// reports the name as "not available". It then waits for the create button to go away and
        /// checks that the displayed name equals the generated one, which is left in the matching
        /// name field.
        /// </summary>
        public IEnumerator CreateFleetOrSquadron(bool isFleet = true, bool isOpen = false)
        {

            yield return StartCoroutine(OpenFleetMenuIfNotAlreadyOpen());

            int tries = 0;
            // Used only to word the failure message when all attempts are used up.
            string guildName = isFleet ? "Fleet" : "Squadron";
            bool isUnavailableName = true;
            do
            {

                if (isFleet)
                {
                    // A fresh random name is drawn on every attempt, so a retry does not resubmit
                    // a rejected name.
                    Newly_Created_Fleet_Name = Q.help.RandomTitleString(10, true);
                    yield return StartCoroutine(Q.driver.Click(FleetHubPanelTestObject.button_beginCreateFleet, "Select Create button to begin new Fleet creation.", 20f));


                    // The ternaries here always pick the fleet input and the fleet name, because
                    // this line runs only inside the isFleet branch.
                    Q.driver.SendKeys(isFleet ? FleetHubPanelTestObject.input_fleetCreateName : FleetHubPanelTestObject.input_squadCreateName, isFleet ? Newly_Created_Fleet_Name : Newly_Created_Squad_Name);

                    string enrollmentStatus = string.Empty;

                    // enrollmentStatus starts empty, so when isOpen is false the carousel arrow is
                    // clicked at least once, and clicking continues until the lower-cased label
                    // reads "restricted". With isOpen true the loop is skipped and the status
                    // shown by default is kept.
                    while (!isOpen && enrollmentStatus != "restricted")
                    {
                        yield return StartCoroutine(Q.driver.Click(FleetHubPanelTestObject.button_fleetEnrollmentState_rightOptionArrow, "Change Enrollment Status by selecting carousel arrow.", 20f));
                        enrollmentStatus = FleetHubPanelTestObject.gui_fleetEnrollmentStateText.text.ToLower();
                    }

                    yield return StartCoroutine(Q.driver.Click(FleetHubPanelTestObject.button_createFleet, "Select Create button for new Fleet.", 20f));

                    // The availability label is read after clicking create. Text containing "not
                    // available" sends the loop round for another name.
                    isUnavailableName = FleetHubPanelTestObject.gui_fleetNameAvailable.text.Contains("not available");
                }
                else
                {
                    Newly_Created_Squad_Name = Q.help.RandomTitleString(10, true);
                    yield return StartCoroutine(Q.driver.Click(FleetHubPanelTestObject.button_createSquad, "Select Create button for new Squad.", 20f));

                    Q.driver.SendKeys(FleetHubPanelTestObject.input_squadCreateName, Newly_Created_Squad_Name);

                    yield return StartCoroutine(Q.driver.Click(FleetHubPanelTestObject.button_confirmCreateSquad, "Select Create button to confirm creation of new Squad.", 20f));

                    // The squad branch uses its own availability label but the same "not
                    // available" text test.
                    isUnavailableName = FleetHubPanelTestObject.gui_squadNameAvailability.text.Contains("not available");
                }
                tries++;

            } while (isUnavailableName && tries <= Max_Create_Tries);

            // The failure branch is reached once tries has passed Max_Create_Tries, which happens
            // after the fourth attempt.
            if (tries > Max_Create_Tries)
            {
                Q.assert.Fail(string.Format("Exceeded the maximum number of attempts for creating a {0}", guildName));
            }


            // Creation is treated as complete once the create button (for a fleet) or the
            // save-new-squad button (for a squad) stops being visible, checked up to 31 times one
            // second apart.
            int maxWait = 30;
            int wait = 0;
            while ((isFleet ? Q.driver.IsActiveVisibleAndInteractable(FleetHubPanelTestObject.button_createFleet, false) : Q.driver.IsActiveVisibleAndInteractable(FleetHubPanelTestObject.button_saveNewSquad, false)) && !(wait > maxWait))
            {
                yield return StartCoroutine(Q.driver.WaitRealTime(1f));
                wait++;
            }

            if (wait > maxWait)
            {
                Q.assert.Fail("Fleet/Squadron could not be created.");
            }

            if (isFleet)
            {
                // The null check comes first so that a missing name label fails the assertion
                // instead of being dereferenced. The message shows a placeholder in that case.
                Q.assert.IsTrue(FleetHubPanelTestObject.gui_fleetName != null && FleetHubPanelTestObject.gui_fleetName.text == Newly_Created_Fleet_Name, string.Format("Newly-created fleet name \"{0}\" should match expected value \"{1}\".", FleetHubPanelTestObject.gui_fleetName == null ? "[Null Fleet Name Object]" : FleetHubPanelTestObject.gui_fleetName.text, Newly_Created_Fleet_Name));
            }
            else
            {
                Q.assert.IsTrue(FleetHubPanelTestObject.gui_squadName != null && FleetHubPanelTestObject.gui_squadName.text == Newly_Created_Squad_Name, string.Format("Newly-created squad name \"{0}\" should match expected value \"{1}\".", FleetHubPanelTestObject.gui_squadName == null ? "[Null Squad Name Object]" : FleetHubPanelTestObject.gui_squadName.text, Newly_Created_Squad_Name));
            }
        }
        /// <summary>
        /// Leaves whatever fleet the player is in. It disbands the fleet when a disband button is
        /// shown, otherwise it leaves, and it handles the large confirmation branch. It ends by
        /// clearing leftover popups and closing the hub.
        /// </summary>
        public IEnumerator LeaveCurrentFleet()
        {
            yield return StartCoroutine(OpenFleetMenuIfNotAlreadyOpen());

            // Disbanding is tried first, and the wait gives the hub time to update before the
            // leave button is checked.
            if (Q.driver.IsActiveVisibleAndInteractable(FleetHubPanelTestObject.button_disbandFleet, false))
            {
                yield return StartCoroutine(Q.driver.Click(FleetHubPanelTestObject.button_disbandFleet, "Disband Fleet."));
                yield return StartCoroutine(Q.driver.WaitRealTime(1f));
            }


            if (Q.driver.IsActiveVisibleAndInteractable(FleetHubPanelTestObject.button_leaveFleet, false))
            {
                yield return StartCoroutine(Q.driver.Click(FleetHubPanelTestObject.button_leaveFleet, "Leave Fleet."));
                yield return StartCoroutine(Q.driver.WaitRealTime(1f));


                // When leaving brings up the large confirmation, this branch confirms it, selects
                // the first listed member, promotes them (through Officer if offered) to Admiral,
                // confirms, and then clicks leave again.
                if (Q.driver.IsActiveVisibleAndInteractable(ConfirmationPopupPanelTestObject.button_big_confirm, false))
                {
                    yield return StartCoroutine(Q.driver.Click(ConfirmationPopupPanelTestObject.button_big_confirm, "Requested object could not be found", 20f));
                    Button member = FleetHubPanelTestObject.GetFleetMemberButtons("").First();

                    yield return StartCoroutine(Q.driver.Click(member, "Select Fleet member.", 20f));

                    // The promote click is optional because the selected member may already hold a
                    // rank that hides this button. The Admiral promotion that follows is always
                    // required.
                    if (Q.driver.IsActiveVisibleAndInteractable(PlayerInspectorPanelTestObject.button_promote, false))
                    {
                        yield return StartCoroutine(Q.driver.Click(PlayerInspectorPanelTestObject.button_promote, "Promote Fleet member."));
                    }
                    yield return StartCoroutine(Q.driver.WaitRealTime(1f));

                    yield return StartCoroutine(Q.driver.Click(PlayerInspectorPanelTestObject.button_promoteToAdmiral, "Promote Fleet Officer to Admiral."));

                    yield return StartCoroutine(Q.driver.Click(PlayerInspectorPanelTestObject.button_close, "Close member inspector."));

                    yield return StartCoroutine(Q.driver.Click(ConfirmationPopupPanelTestObject.button_small_confirm, "Requested object could not be found", 20f));

                    yield return StartCoroutine(Q.driver.Click(FleetHubPanelTestObject.button_leaveFleet, "Leave Fleet."));

                }
                yield return StartCoroutine(Q.driver.WaitRealTime(1f));
            }

            // Two TryClicks on the small confirmation dismiss up to two leftover popups from the
            // steps above. Each one is skipped without failing if no popup is showing.
            yield return StartCoroutine(Q.driver.TryClick(ConfirmationPopupPanelTestObject.button_small_confirm, 2f));
            yield return StartCoroutine(Q.driver.TryClick(ConfirmationPopupPanelTestObject.button_small_confirm, 2f));
            // Closing the hub afterwards means callers that need it must reopen it, as each of
            // them does.
            yield return StartCoroutine(Q.driver.TryClick(FleetHubPanelTestObject.button_closeFleets, 2f));
        }
        /// <summary>
        /// Opens the mail screen from the HUD menu, opens the mail item whose title equals
        /// emailInviteTitle, confirms it and closes the mail screen. Each panel transition is
        /// guarded by a 30-second wait.
        /// </summary>
        public IEnumerator AcceptInviteFromMail(string emailInviteTitle)
        {
            yield return StartCoroutine(Q.driver.TryClick(HUDTestObject.button_menu, 5f));
            yield return StartCoroutine(Q.game.WaitForPanel(typeof(MenuPanel), 30f));
            yield return StartCoroutine(Q.driver.TryClick(MenuPanelTestObject.button_mail, 5f));
            yield return StartCoroutine(Q.game.WaitForPanel(typeof(MailPanel), 30f));

            // The condition names the MailPanelTestObject member "button_emailList" as a string
            // and waits up to 20 seconds for any mail to be listed, so the item lookup below does
            // not run against an empty list.
            yield return StartCoroutine(Q.driver.WaitForCondition(typeof(MailPanelTestObject), "button_emailList", Condition.Any, "Wait for emails to appear in mail panel.", 20f, false));

            // The item is looked up by title. If no mail carries that title, Click fails with the
            // given message after its 20-second timeout.
            yield return StartCoroutine(Q.driver.Click(MailPanelTestObject.button_mailItem(emailInviteTitle), "Get expected email.", 20f));
            yield return StartCoroutine(Q.driver.Click(MailPanelTestObject.button_confirmButton, "Select confirm button in email.", 20f));
            yield return StartCoroutine(Q.driver.Click(MailPanelTestObject.button_close, "Close Mail Menu after accepting Fleet invitation.", 20f));
        }
        #endregion Utility
    }
}
