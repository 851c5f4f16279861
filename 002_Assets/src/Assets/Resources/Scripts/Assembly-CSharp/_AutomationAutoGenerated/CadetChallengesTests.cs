/*
 * Runs UI automation against the cadet challenge panel. A class-level setup tops up the player's
 * Dilithium and fills a table pairing missions with crew, once. A per-test setup opens the panel
 * from the HUD. The three tests buy tickets up to the exchange limit, check the schedule and
 * timer, and play the first quest of the current challenge. The quest test looks up crew in the
 * shared table by the current mission type and quest title, grants those crew, and passes them to
 * the dispute steps. Each click and wait is a coroutine yielded through StartCoroutine, so the
 * steps run strictly in order.
 */
namespace TrilleonAutomation
{
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.SceneManagement;

    /// <summary>
    /// The automation attributes mark this MonoBehaviour's coroutines as setup steps or tests.
    /// StartCoroutine needs a live component instance, which is why the tests are methods on a
    /// MonoBehaviour.
    /// </summary>
    [AutomationClass]
    public class CadetChallengesTests : MonoBehaviour
    {
        /// <summary>
        /// Each entry is ((mission type, mission name), (crew symbol, (display name, level))). The
        /// same mission pair repeats once per crew member, so one mission maps to several entries.
        /// The advanced missions reuse the plain mission names and differ only by their type
        /// string. A lookup must therefore match both parts of the outer key.
        /// </summary>
        private List<KeyValuePair<KeyValuePair<string,string>, KeyValuePair<string, KeyValuePair<string, string>>>> BestCrewForMissions =
            new List<KeyValuePair<KeyValuePair<string, string>, KeyValuePair<string,KeyValuePair<string,string>>>>();

        [SetUpClass]
        public IEnumerator SetUpClass()
        {
            // The grant starts empty and is only sent when a top-up is needed.
            Grant grant = new Grant();
            // Tops the balance up to exactly 9999. For example, a balance of 4000 gives a grant of
            // 5999. A balance already at or above 9999 sends no grant at all.
            if (GameMaster.Dilithium < 9999)
            {
                grant.Dilithium = 9999 - GameMaster.Dilithium;
                yield return StartCoroutine(Q.game.commands.GrantPlayer(grant));
            }

            // Filling only when the list is empty keeps a repeated SetUpClass on the same instance
            // from adding every entry twice.
            if (!BestCrewForMissions.Any())
            {
                // These locals are reassigned for each entry. The KeyValuePair values are structs,
                // so each Add stores a snapshot, and a later reassignment does not change earlier
                // entries.
                string name = string.Empty;
                KeyValuePair<string, string> mission = new KeyValuePair<string, string>();
                KeyValuePair<string, KeyValuePair<string, string>> crewMember = new KeyValuePair<string, KeyValuePair<string, string>>();

                // Five mission blocks follow, each adding three crew members, for 15 entries in
                // total. Every entry uses the same level string.
                string missionType = "Ex Astris, Scientia";
                string missionName = "Bravery in Action";
                mission = new KeyValuePair<string, string>(missionType, missionName);
                // The level is set once here and reused by every later entry, because no block
                // reassigns it.
                string level = "100";
                string crewSymbol = "crusher_labcoat_crew";
                name = "Crusher";
                crewMember = new KeyValuePair<string, KeyValuePair<string, string>>(crewSymbol, new KeyValuePair<string, string>(name,level));
                BestCrewForMissions.Add(new KeyValuePair<KeyValuePair<string, string>, KeyValuePair<string, KeyValuePair<string, string>>>(mission, crewMember));
                crewSymbol = "sisko_promoted_crew";
                name = "Sisko";
                crewMember = new KeyValuePair<string, KeyValuePair<string, string>>(crewSymbol, new KeyValuePair<string, string>(name, level));
                BestCrewForMissions.Add(new KeyValuePair<KeyValuePair<string, string>, KeyValuePair<string, KeyValuePair<string, string>>>(mission, crewMember));
                crewSymbol = "seska_seskastarfleet_crew";
                name = "Seska";
                crewMember = new KeyValuePair<string, KeyValuePair<string, string>>(crewSymbol, new KeyValuePair<string, string>(name, level));
                BestCrewForMissions.Add(new KeyValuePair<KeyValuePair<string, string>, KeyValuePair<string, KeyValuePair<string, string>>>(mission, crewMember));

                missionType = "The United Federation";
                missionName = "History Interrupted";
                mission = new KeyValuePair<string, string>(missionType, missionName);
                crewSymbol = "rmor_voyager_crew";
                name = "R\'Mor";
                crewMember = new KeyValuePair<string, KeyValuePair<string, string>>(crewSymbol, new KeyValuePair<string, string>(name, level));
                BestCrewForMissions.Add(new KeyValuePair<KeyValuePair<string, string>, KeyValuePair<string, KeyValuePair<string, string>>>(mission, crewMember));
                crewSymbol = "haron_first_maje_crew";
                name = "Haron";
                crewMember = new KeyValuePair<string, KeyValuePair<string, string>>(crewSymbol, new KeyValuePair<string, string>(name, level));
                BestCrewForMissions.Add(new KeyValuePair<KeyValuePair<string, string>, KeyValuePair<string, KeyValuePair<string, string>>>(mission, crewMember));
                crewSymbol = "persis_crew";
                name = "Persis";
                crewMember = new KeyValuePair<string, KeyValuePair<string, string>>(crewSymbol, new KeyValuePair<string, string>(name, level));
                BestCrewForMissions.Add(new KeyValuePair<KeyValuePair<string, string>, KeyValuePair<string, KeyValuePair<string, string>>>(mission, crewMember));

                // The "Adv:" prefix here is what Challenge_FirstMission_CanComplete tests to
                // choose a different grant argument for these crew.
                missionType = "Adv: The United Federation";
                missionName = "History Interrupted";
                mission = new KeyValuePair<string, string>(missionType, missionName);
                crewSymbol = "ogawa_ensign_crew";
                name = "Ogawa";
                crewMember = new KeyValuePair<string, KeyValuePair<string, string>>(crewSymbol, new KeyValuePair<string, string>(name, level));
                BestCrewForMissions.Add(new KeyValuePair<KeyValuePair<string, string>, KeyValuePair<string, KeyValuePair<string, string>>>(mission, crewMember));
                crewSymbol = "janeway_rifle_crew";
                name = "Janeway";
                crewMember = new KeyValuePair<string, KeyValuePair<string, string>>(crewSymbol, new KeyValuePair<string, string>(name, level));
                BestCrewForMissions.Add(new KeyValuePair<KeyValuePair<string, string>, KeyValuePair<string, KeyValuePair<string, string>>>(mission, crewMember));
                crewSymbol = "torres_mindcontrolled_crew";
                name = "Torres";
                crewMember = new KeyValuePair<string, KeyValuePair<string, string>>(crewSymbol, new KeyValuePair<string, string>(name, level));
                BestCrewForMissions.Add(new KeyValuePair<KeyValuePair<string, string>, KeyValuePair<string, KeyValuePair<string, string>>>(mission, crewMember));

                missionType = "A Certain Formality";
                missionName = "Down Once More";
                mission = new KeyValuePair<string, string>(missionType, missionName);
                // The same crew symbol can appear under several missions. Each occurrence is a
                // separate entry.
                crewSymbol = "crusher_labcoat_crew";
                name = "Crusher";
                crewMember = new KeyValuePair<string, KeyValuePair<string, string>>(crewSymbol, new KeyValuePair<string, string>(name, level));
                BestCrewForMissions.Add(new KeyValuePair<KeyValuePair<string, string>, KeyValuePair<string, KeyValuePair<string, string>>>(mission, crewMember));
                crewSymbol = "seven_allblue_crew";
                name = "Seven";
                crewMember = new KeyValuePair<string, KeyValuePair<string, string>>(crewSymbol, new KeyValuePair<string, string>(name, level));
                BestCrewForMissions.Add(new KeyValuePair<KeyValuePair<string, string>, KeyValuePair<string, KeyValuePair<string, string>>>(mission, crewMember));
                crewSymbol = "persis_crew";
                name = "Persis";
                crewMember = new KeyValuePair<string, KeyValuePair<string, string>>(crewSymbol, new KeyValuePair<string, string>(name, level));
                BestCrewForMissions.Add(new KeyValuePair<KeyValuePair<string, string>, KeyValuePair<string, KeyValuePair<string, string>>>(mission, crewMember));

                missionType = "Adv: A Certain Formality";
                missionName = "Down Once More";
                mission = new KeyValuePair<string, string>(missionType, missionName);
                crewSymbol = "kes_nurse_crew";
                name = "Kes";
                crewMember = new KeyValuePair<string, KeyValuePair<string, string>>(crewSymbol, new KeyValuePair<string, string>(name, level));
                BestCrewForMissions.Add(new KeyValuePair<KeyValuePair<string, string>, KeyValuePair<string, KeyValuePair<string, string>>>(mission, crewMember));
                crewSymbol = "odo_constable_crew";
                name = "Odo";
                crewMember = new KeyValuePair<string, KeyValuePair<string, string>>(crewSymbol, new KeyValuePair<string, string>(name, level));
                BestCrewForMissions.Add(new KeyValuePair<KeyValuePair<string, string>, KeyValuePair<string, KeyValuePair<string, string>>>(mission, crewMember));
                crewSymbol = "janeway_rifle_crew";
                name = "Janeway";
                crewMember = new KeyValuePair<string, KeyValuePair<string, string>>(crewSymbol, new KeyValuePair<string, string>(name, level));
                BestCrewForMissions.Add(new KeyValuePair<KeyValuePair<string, string>, KeyValuePair<string, KeyValuePair<string, string>>>(mission, crewMember));
            }
        }

        [SetUp]
        public IEnumerator SetUp()
        {
            // Every test starts by reading panel fields, so it depends on this click and panel
            // wait having finished first.
            yield return StartCoroutine(Q.driver.Click(HUDTestObject.button_cadetChallenges));
            yield return StartCoroutine(Q.game.WaitForPanel(typeof(CadetChallengePanel)));
        }

        [Automation("SMOKETEST")]
        [Automation("Cadet Challenge")]
        public IEnumerator Challenge_Tickets_CanPurchase()
        {
            // The purchase count expected below is derived from this starting ticket count.
            int prePurchaseTicketCount = CadetChallengePanelTestObject.number_currentTickets;
            // Integer division groups the tickets in sixes. For example, VIP 0 with 6 tickets
            // gives 0 + 2 - (1 - 1) = 2 purchases. VIP 3 with 12 tickets gives 3 + 2 - (2 - 1) = 4
            // purchases. A count of 7 divides like 6.
            int expectedPurchasesAllowed = GameMaster.VIP + 2 - ((prePurchaseTicketCount / 6) - 1);
            for (int x = 0; x < expectedPurchasesAllowed; x++)
            {
                yield return StartCoroutine(Q.driver.Click(CadetChallengePanelTestObject.button_tickets, "Select Cadet Challenge Tickets button."));
                yield return StartCoroutine(Q.game.WaitForPanel(typeof(PurchasePopupPanel)));
                yield return StartCoroutine(Q.driver.Click(PurchasePopupPanelTestObject.button_confirm, "Select Confirm Cadet Challenge Tickets purchase button."));

                // The ticket count updates after a delay, so the loop polls once per real-time
                // second. With tries checked as <= 15, it waits at most 16 seconds before giving
                // up.
                int maxTries = 15;
                int tries = 0;
                while (CadetChallengePanelTestObject.number_currentTickets == prePurchaseTicketCount
                       && tries <= maxTries)
                {
                    yield return StartCoroutine(Q.driver.WaitRealTime(1f));
                    tries++;
                }

                // tries only exceeds maxTries when the loop ran out without the count ever
                // changing.
                if (tries > maxTries)
                {
                    Q.assert.Fail("The number of Cadet Challenge Tickets did not increase when purchasing more.");
                }

                // Each purchase must add exactly 6 tickets. The baseline then moves up by 6, so
                // the next iteration compares against the new total.
                Q.assert.IsTrue(prePurchaseTicketCount + 6 == CadetChallengePanelTestObject.number_currentTickets,
                    string.Format("The number of Cadet Challenge Tickets should be 6 greater after a purchase. Before Purchase [{0}] - After Purchase [{1}]",
                        prePurchaseTicketCount.ToString(), CadetChallengePanelTestObject.number_currentTickets.ToString()));
                prePurchaseTicketCount += 6;
            }

            // One more click after the allowed purchases is expected to reach the exchange limit.
            // Afterwards the popup is closed so the next test starts from the panel.
            yield return StartCoroutine(Q.driver.Click(CadetChallengePanelTestObject.button_tickets, "Select Cadet Challenge Tickets button."));
            PurchasePopupPanelTestObject.gui_title.text.ContainsOrEquals("Used Max Tickets Exchanges");
            yield return StartCoroutine(Q.game.WaitForPanel(typeof(PurchasePopupPanel)));
            yield return StartCoroutine(Q.driver.Click(PurchasePopupPanelTestObject.button_close, "Select back button on Purchase Confirmation popup."));
        }

        [Automation("SMOKETEST")]
        [Automation("Cadet Challenge")]
        public IEnumerator Challenge_Schedule_CanView()
        {
            // The image and the timer are checked before anything is clicked, so this looks at the
            // panel's initial state.
            Q.assert.IsActiveVisibleAndInteractable(CadetChallengePanelTestObject.obj_bonusRewardImage.gameObject, "Bonus Reward imgae should be visible.");
            Q.assert.IsActiveVisibleAndInteractable(CadetChallengePanelTestObject.gui_durationTimer.gameObject, "Duration timer should be visible.");
            // The timer text is captured, then one real-time second passes. The assertion requires
            // the text to differ, so a timer that does not tick fails the test.
            string timerText = CadetChallengePanelTestObject.gui_durationTimer.text;
            yield return StartCoroutine(Q.driver.WaitRealTime(1f));
            Q.assert.IsTrue(timerText != CadetChallengePanelTestObject.gui_durationTimer.text, "Duration timer should update every second.");
            
            yield return StartCoroutine(Q.driver.Click(CadetChallengePanelTestObject.button_schedule, "Select Cadet Challenge Schedule button."));
            // The schedule must list exactly seven daily challenges.
            Q.assert.IsTrue(CadetChallengePanelTestObject.gui_dailyChallengeNames.Count == 7, 
                string.Format("7 challenges should be visible in schedule. {0} are displayed.",
                    CadetChallengePanelTestObject.gui_dailyChallengeNames.Count));
            Q.assert.IsActiveVisibleAndInteractable(CadetChallengePanelTestObject.objs_dailyChallengeName, "Each day's challenge should be visible in schedule.");
            Q.assert.IsActiveVisibleAndInteractable(CadetChallengePanelTestObject.buttons_scheduleInfo, "Each day's challenge info button should be accessible.", false, true);
            // Each info button is paired with the overlay at the same index. The overlay list
            // needs at least as many items as there are buttons.
            for(int x = 0; x < CadetChallengePanelTestObject.buttons_scheduleInfo.Count; x++)
            {
                yield return StartCoroutine(Q.driver.Click(CadetChallengePanelTestObject.buttons_scheduleInfo[x],
                    string.Format("Select Cadet Challenge Schedule info button for day {0}.",
                        (x + 1).ToString())));
                Q.assert.IsActiveVisibleAndInteractable(CadetChallengePanelTestObject.objs_infoTextOverlays[x], "Selecting the info button for the current day should make the corresponding info text visible");
            }
            
            // Each scheduled name is lowercased and must contain at least one of these substrings.
            // For example, "Adv: The United Federation" becomes "adv: the united federation",
            // which matches "united federation".
            string[] expectedChallenges = new[] {"united federation", "ex astris, scientia", "a certain formality"};
            for(int x = 0; x < CadetChallengePanelTestObject.gui_dailyChallengeNames.Count; x++)
            {
                // match is never reset inside the inner loop, so one hit among the three
                // substrings is enough for that name.
                bool match = false;
                for(int y = 0; y < expectedChallenges.Length; y++)
                {
                    if (CadetChallengePanelTestObject.gui_dailyChallengeNames[x].text.ToLower().Contains(expectedChallenges[y]))
                    {
                        match = true;
                    }
                }

                Q.assert.IsTrue(match, string.Format("Scheduled challenges should contain one of the expected names \"{0}\". Scheduled name \"{1}\".",
                    string.Join(", ", expectedChallenges), CadetChallengePanelTestObject.gui_dailyChallengeNames[x].text.ToLower()));
            }
            
            yield return StartCoroutine(Q.driver.Click(CadetChallengePanelTestObject.button_scheduleBack, "Select back button."));
        }

        [Automation("SMOKETEST")]
        [Automation("Cadet Challenge")]
        public IEnumerator Challenge_FirstMission_CanComplete()
        {
            // The mission type is read before engaging. It is later used both to look up crew and
            // to pick the grant argument.
            string missionTypeName = CadetChallengePanelTestObject.string_missionTypeName;
            Q.assert.IsTrue(CadetChallengePanelTestObject.string_narratorName.Contains("Riker"),
                "Admiral Riker appears as name of narrator.");
            Q.assert.IsTrue(CadetChallengePanelTestObject.string_narratorImageFileName.Contains("riker"),
                "Admiral Riker appears as image of narrator.");
            Q.assert.IsTrue(!string.IsNullOrEmpty(CadetChallengePanelTestObject.gui_challengeTitle.text),
                "Challenge title appears next to narrator.");
            Q.assert.IsTrue(CadetChallengePanelTestObject.gui_challengeDescription.text.Contains("You may only use"),
                "Challenge description appears next to narrator.");
            
            yield return StartCoroutine(Q.driver.Click(CadetChallengePanelTestObject.button_engage, "Select Engage button."));
            yield return StartCoroutine(Q.game.WaitForPanel(typeof(DisputePanel)));
            // Quest buttons appear asynchronously. The loop waits one second per pass while the
            // countdown is >= 0, so up to 31 seconds. It only ends at -1 when no button ever
            // appeared.
            int waitTime = 30;
            while (!DisputePanelTestObject.buttons_quest.Any()
                   && waitTime >= 0)
            {
                yield return StartCoroutine(Q.driver.WaitRealTime(1f));
                waitTime--;
            }

            if (waitTime < 0)
            {
                Q.assert.Fail("Quest selections did not appear in a reasonable time for Cadet Challenge Dispute panel.");
            }

            // The dispute panel must offer exactly five quests, and all three difficulty buttons
            // must be usable before the first quest is chosen.
            Q.assert.IsTrue(DisputePanelTestObject.buttons_quest.Count == 5, "Five questions should appear in the Cadet Challenge dispute panel.");
            Q.assert.IsActiveVisibleAndInteractable(DisputePanelTestObject.button_difficultyNormal, "Normal difficulty button should be active.");
            Q.assert.IsActiveVisibleAndInteractable(DisputePanelTestObject.button_difficultyElite, "Elite difficulty button should be active.");
            Q.assert.IsActiveVisibleAndInteractable(DisputePanelTestObject.button_difficultyEpic, "Epic difficulty button should be active.");
            yield return StartCoroutine(Q.driver.Click(DisputePanelTestObject.buttons_quest.First(), "Select first quest icon."));

            // Crew are chosen by matching the panel's mission type to the entry's type, and the
            // quest popup title to the entry's mission name. The matches are reduced to their
            // crew-member values. If nothing matches, crew is empty: the grant loop does nothing
            // and the dispute runs with an empty list.
            List<KeyValuePair<string, KeyValuePair<string, string>>> crew =
                BestCrewForMissions.FindAll(x => missionTypeName == x.Key.Key && QuestPopupTestObject.gui_title.text == x.Key.Value)
                    .ExtractListOfValuesFromKeyValList();
            yield return StartCoroutine(Q.driver.WaitRealTime(1f));
            yield return StartCoroutine(Q.game.WaitForPanel(typeof(QuestPopup)));
            Q.assert.IsTrue(QuestPopupTestObject.objs_rewardsPreview.Count > 1, "Player sees preview of potential mission rewards.");
            yield return StartCoroutine(Q.driver.Click(QuestPopupTestObject.button_travel, "Select Travel button."));

            yield return StartCoroutine(Q.game.WaitForPanel(typeof(MissionResponsePanel)));
            // The confirm button only becomes usable after the narrative content shows, so the
            // test waits for it rather than clicking straight away.
            yield return StartCoroutine(Q.driver.WaitForCondition(MissionResponsePanelTestObject.button_confirm, Condition.IsActiveVisibleAndInteractable, string.Empty, "Wait for narrative content to appear for Cadet Mission."));
            yield return StartCoroutine(Q.driver.Click(MissionResponsePanelTestObject.button_confirm, "Select \"accept mission\" button."));
            // The mission dialogues are cleared before crew are granted and the dispute begins.
            yield return StartCoroutine(Q.help.ClickThroughMissionDialogues());

            for(int c = 0; c < crew.Count; c++)
            {
                // Each crew member is granted by its symbol. The second argument is 3 when the
                // mission type contains "Adv:" and 2 otherwise, and 100 is always passed as the
                // last argument.
                yield return StartCoroutine(Q.help.GrantUpgradedCrewWithWideTraitCoverage(crew[c].Key, missionTypeName.Contains("Adv:") ? 3 : 2, 100));
            }

            // The dispute steps receive the same crew list that was just granted.
            yield return StartCoroutine(DisputePanelTestObject.steps.RunDispute(crew));

            yield return StartCoroutine(Q.help.ClickThroughMissionDialogues());

            // After completing the quest, the panel is expected to show a cooldown: the engage
            // button's state is checked and the next-attempt timer must be visible.
            Q.assert.IsActiveVisibleAndInteractable(CadetChallengePanelTestObject.button_engage,
                "Player is not allowed to interact with the engage button while a timer is in affect.", true, true);
            Q.assert.IsActiveVisibleAndInteractable(CadetChallengePanelTestObject.gui_nextAttemptTime.gameObject,
                "Player sees a cooldown timer notice under the Engage Button.");
            // A two-second pause comes before closing the panel.
            yield return StartCoroutine(Q.driver.WaitRealTime(2f));
            yield return StartCoroutine(Q.driver.Click(CadetChallengePanelTestObject.button_close, "Close Cadet Challenges panel."));
        }
    }
}
