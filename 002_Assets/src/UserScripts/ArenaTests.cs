/*
 * Unity coroutine UI tests for the arena (PvP) screens, driven through the shared Q object, where
 * Q.driver clicks and waits, Q.game waits for panels and sends commands, and Q.assert records
 * checks. The method marked SetUp grants currency and opens the arena from the HUD, so the tests
 * start on PvpDivisionsPanel and first wait for it. The tests then move through panels by
 * clicking, and poll once per real-time second with counters that bound each wait. The method
 * marked TearDown dismisses an item info popup if one is still present.
 * Arena_SupportingFeatures_CanAccess names Arena_CommanderDivision_Battle_CanComplete in its
 * DependencyWeb attribute.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using TMPro;
using System;

namespace TrilleonAutomation
{
    /// <summary>
    /// Each method yields on StartCoroutine so a driver or game step finishes before the next one
    /// starts. StartCoroutine is a MonoBehaviour instance method, which is why the class derives
    /// from MonoBehaviour.
    /// </summary>
    [AutomationClass]
    public class ArenaTests : MonoBehaviour
    {
        public ArenaTests() { }

        /// <summary>
        /// Runs in two steps: it yields on the grant of 250 Dilithium until that command finishes,
        /// and only then clicks the HUD arena button. Clicking first could open the arena before
        /// the grant has been applied.
        /// </summary>
        [SetUp]
        public IEnumerator SetUp()
        {
            Grant arena = new Grant();
            arena.Dilithium = 250;

            yield return StartCoroutine(Q.game.commands.GrantPlayer(arena));

            yield return StartCoroutine(Q.driver.Click(HUDTestObject.button_arena, "Requested object could not be found"));
        }

        /// <summary>
        /// Opens the Commander Division, waits for the battle stations button, then assigns a
        /// random unstationed crew member to each ship crew slot. It ends by closing the panel and
        /// accepting the confirmation popup.
        /// </summary>
        [Automation("SMOKETEST")]
        [Automation("Arena")]
        [DependencyTest(1)]
        public IEnumerator Arena_CommanderDivision_ShipAndCrew_CanSet()
        {
            yield return StartCoroutine(Q.game.WaitForPanel(typeof(PvpDivisionsPanel)));

            yield return StartCoroutine(Q.driver.Click(PvpDivisionsPanelTestObject.button_commanderDivision, "Select Commander Division option."));

            // Countdown for the poll below. Each pass waits one real-time second and decrements,
            // so the loop ends when the button is usable or after 15 waits. Running out of waits
            // does not fail the test here; the click that follows then meets the button as it is.
            int maxWait = 15;
            yield return StartCoroutine(Q.game.WaitForPanel(typeof(PVPMatchPanel), 30));
            while(!Q.driver.IsActiveVisibleAndInteractable(PVPMatchPanelTestObject.button_battlestations) && maxWait > 0)
            {
                yield return StartCoroutine(Q.driver.WaitRealTime(1));
                maxWait--;
            }

            yield return StartCoroutine(Q.driver.Click(PVPMatchPanelTestObject.button_battlestations, "Select Battle Stations button."));
            yield return StartCoroutine(Q.game.WaitForPanel(typeof(PVPBattleStationsPanel), 30));
            // Slot count is read from the test object on each pass. Each slot is clicked before a
            // crew choice, and the one-second pause comes before the next slot is clicked.
            for (int i = 0; i < PVPBattleStationsPanelTestObject.buttons_shipCrewSlot.Count; i++)
            {
                yield return StartCoroutine(Q.driver.Click(PVPBattleStationsPanelTestObject.buttons_shipCrewSlot[i], "Select Battle Station slot."));
                yield return StartCoroutine(Q.driver.Click(PVPBattleStationsPanelTestObject.buttons_unStationedCrewChoice.Random(), "Select Crew to assign to selected Battle Station slot."));
                yield return StartCoroutine(Q.driver.WaitRealTime(1));
            }

            // Closing the panel brings up a confirmation popup, and the small confirm button on it
            // must be clicked to accept the changes.
            yield return StartCoroutine(Q.driver.Click(PVPBattleStationsPanelTestObject.button_close, "Close Battle Stations panel."));
            yield return StartCoroutine(Q.driver.Click(ConfirmationPopupPanelTestObject.button_small_confirm, "Accept Battle Station modifications."));   
        }

        /// <summary>
        /// Buys arena tickets from the match panel and expects the ticket count to rise by exactly
        /// 10.
        /// </summary>
        [Automation("SMOKETEST")]
        [Automation("Arena")]
        public IEnumerator Arena_AdditionalTickets_CanPurchase()
        {
            yield return StartCoroutine(Q.game.WaitForPanel(typeof(PvpDivisionsPanel)));

            yield return StartCoroutine(Q.driver.Click(PvpDivisionsPanelTestObject.button_commanderDivision, "Select Commander Division option."));

            yield return StartCoroutine(Q.game.WaitForPanel(typeof(PVPMatchPanel), 30));
            
            // The count is captured before the purchase so the polling loop can detect a change.
            int prePurchaseTicketCount = PVPMatchPanelTestObject.number_currentTickets;
            yield return StartCoroutine(Q.driver.Click(PVPMatchPanelTestObject.button_tickets, "Select Arena Tickets button."));

            yield return StartCoroutine(Q.game.WaitForPanel(typeof(PurchasePopupPanel), 30));

            yield return StartCoroutine(Q.driver.Click(PurchasePopupPanelTestObject.button_confirm, "Select Confirm Arena Tickets purchase button."));

            // The loop runs while the count is unchanged and tries is at most 15, so a count that
            // never changes gives 16 one-second waits and leaves tries at 16.
            int maxTries = 15;
            int tries = 0;
            while(prePurchaseTicketCount == PVPMatchPanelTestObject.number_currentTickets && tries <= maxTries)
            {
                yield return StartCoroutine(Q.driver.WaitRealTime(1));
                tries++;
            }

            // Only an exhausted loop makes tries exceed maxTries. For example, if the count
            // changes on the third check, tries is 2 and this fail is skipped.
            if(tries > maxTries)
                Q.assert.Fail(@"The number of Arena Tickets did not increase when purchasing more. This can occur if the maximum number of ticket refills have already been purchased. However, this will normally not be a relevant issue outside of local test runs.");

            // The loop only shows that the count changed, so this check needs the exact amount.
            // For example, 5 tickets before must read 15 after; a rise to 12 fails.
            Q.assert.IsTrue(prePurchaseTicketCount + 10 == PVPMatchPanelTestObject.number_currentTickets, $"The number of Arena Tickets should be 10 greater after a purchase. Before Purchase [{prePurchaseTicketCount.ToString()}] - After Purchase [{PVPMatchPanelTestObject.number_currentTickets.ToString()}]");            
            yield return null;
        }

        /// <summary>
        /// Checks the Commander Division match panel's header, ship info and buttons, starts a
        /// battle, plays it through the helper, and continues past the rewards panel.
        /// </summary>
        [Automation("SMOKETEST")]
        [Automation("Arena")]
        public IEnumerator Arena_CommanderDivision_Battle_CanComplete()
        {
            yield return StartCoroutine(Q.game.WaitForPanel(typeof(PvpDivisionsPanel)));

            yield return StartCoroutine(Q.driver.Click(PvpDivisionsPanelTestObject.button_commanderDivision, "Select Commander Division option."));

            yield return StartCoroutine(Q.game.WaitForPanel(typeof(PVPMatchPanel), 30));

            // Waits up to 15 real-time seconds for opponent choices to appear. One more second
            // then passes before the panel checks.
            int maxWait = 15;
            
            while(!PVPMatchPanelTestObject.button_opponentChoices.Any() && maxWait > 0)
            {
                yield return StartCoroutine(Q.driver.WaitRealTime(1));
                maxWait--;
            }
            
            yield return StartCoroutine(Q.driver.WaitRealTime(1));
            Q.assert.IsActiveVisibleAndInteractable(PVPMatchPanelTestObject.button_back, "Back button is interactable.");
            Q.assert.IsActiveVisibleAndInteractable(PVPMatchPanelTestObject.button_close, "Close button is interactable.");
            Q.assert.IsActiveVisibleAndInteractable(PVPMatchPanelTestObject.button_tickets, "Ticket Currency indicator is interactable.");
            // Exact string equality, so any other header text, including case or spacing
            // differences, fails.
            Q.assert.IsTrue(PVPMatchPanelTestObject.gui_tierName.text == "Commander Division", "Tier name (Commander Division) is listed in header.");
            Q.assert.IsTrue(PVPMatchPanelTestObject.obj_shipIcon.activeInHierarchy, "Player ship's icon is visible.");
            Q.assert.IsActiveVisibleAndInteractable(PVPMatchPanelTestObject.obj_shipLevel, "Player ship's level is visible.");
            Q.assert.IsActiveVisibleAndInteractable(PVPMatchPanelTestObject.obj_shipShields, "Player ship's shield information is visible.");
            Q.assert.IsActiveVisibleAndInteractable(PVPMatchPanelTestObject.obj_shipHull, "Player ship's hull information is visible.");
            Q.assert.IsTrue(PVPMatchPanelTestObject.obj_battleActions.Any(), "Ship's available battle actions are displayed.");
            Q.assert.IsActiveVisibleAndInteractable(PVPMatchPanelTestObject.obj_playerRank, "Player rank is visible.");
            Q.assert.IsActiveVisibleAndInteractable(PVPMatchPanelTestObject.button_divisionsAndLeaderboards, "Player ship's hull information is visible.");
            Q.assert.IsActiveVisibleAndInteractable(PVPMatchPanelTestObject.button_battlestations, "Player ship's hull information is visible.");
            
            // Select an opponent to battle.

            GameObject choice = null;
            // With fewer than three choices, the first choice that is active, visible and
            // interactable is taken. First throws if none pass the filter. With three or more, any
            // choice may be picked at random, with no visibility filter.
            if(PVPMatchPanelTestObject.button_opponentChoices.Count < 3)
                choice = PVPMatchPanelTestObject.button_opponentChoices.FindAll(x => Q.driver.IsActiveVisibleAndInteractable(x, false)).First();
            else
                choice = PVPMatchPanelTestObject.button_opponentChoices.Random();

            yield return StartCoroutine(Q.driver.Click(choice, "Start Battle."));

            // The helper runs the battle. A rewards panel is then awaited (30 is passed), and
            // continue is attempted with TryClick and 10f instead of Click.
            yield return StartCoroutine(Q.help.ShipBattleActivateAbilities());
            yield return StartCoroutine(Q.game.WaitForPanel(typeof(RewardsPanel), 30));
            yield return StartCoroutine(Q.driver.TryClick(RewardsPanelTestObject.button_continue,10f));
        }

        [Automation("SMOKETEST")]
        [Automation("Arena")]
        [DependencyWeb(new[] { "Arena_CommanderDivision_Battle_CanComplete" })]
        public IEnumerator Arena_SupportingFeatures_CanAccess()
        {
            // Checks the divisions panel, then visits each division's leaderboard, player ship
            // info, Your Rank tab and ranked rewards.
            yield return StartCoroutine(Q.game.WaitForPanel(typeof(PvpDivisionsPanel)));

            Q.assert.IsActiveVisibleAndInteractable(PvpDivisionsPanelTestObject.gui_admiralDivision, "Admiral Division rank should be visible");
            Q.assert.IsActiveVisibleAndInteractable(PvpDivisionsPanelTestObject.gui_captainDivision, "Captain Division rank should be visible");
            Q.assert.IsActiveVisibleAndInteractable(PvpDivisionsPanelTestObject.gui_commanderDivision, "Commander Division rank should be visible");
            Q.assert.IsActiveVisibleAndInteractable(PvpDivisionsPanelTestObject.obj_reward_admiralDivision, "Admiral Division reward should be visible");
            Q.assert.IsActiveVisibleAndInteractable(PvpDivisionsPanelTestObject.obj_reward_captainDivision, "Captain Division reward should be visible");
            Q.assert.IsActiveVisibleAndInteractable(PvpDivisionsPanelTestObject.obj_reward_commanderDivision, "Commander Division reward should be visible");
            Q.assert.IsActiveVisibleAndInteractable(PvpDivisionsPanelTestObject.button_leaderboards_admiralDivision, "Admiral Division leaderboards button should be visible");
            Q.assert.IsActiveVisibleAndInteractable(PvpDivisionsPanelTestObject.button_leaderboards_captainDivision, "Captain Division leaderboards button should be visible");
            Q.assert.IsActiveVisibleAndInteractable(PvpDivisionsPanelTestObject.button_leaderboards_commanderDivision, "Commander Division leaderboards button should be visible");

            // Order matters because i also indexes guis_divisionRequirementsDescription. For
            // example, i = 1 pairs "Captain" with the description at index 1, so this list must
            // follow the panel's order.
            var divisions = new List<string> () {"Commander", "Captain", "Admiral"};
            for (int i = 0; i < divisions.Count; i++)
            {
                // Each pass ends with back and close, which leave the arena. Later passes
                // therefore reopen it from the HUD, while the first pass starts where SetUp left
                // it.
                if(i > 0)
                    yield return StartCoroutine(Q.driver.Click(HUDTestObject.button_arena, "Requested object could not be found"));
                
                Button leaderboardButton = null;
                // Each case must supply exactly six strings because the check below reads indexes
                // 0 through 5.
                string[] expectedText = new string[]{};

                switch(divisions[i])
                {
                    case "Commander":
                        leaderboardButton = PvpDivisionsPanelTestObject.button_leaderboards_commanderDivision;
                        expectedText = new[] { @"1 star", @"2 star", @"ships only", @"Common", @"Rare", @"crew" };
                        break;
                    case "Captain":
                        leaderboardButton = PvpDivisionsPanelTestObject.button_leaderboards_captainDivision;
                        expectedText = new[] { @"3 star", @"4 star", @"ships only", @"Common", @"Super Rare", @"crew" };
                        break;
                    case "Admiral":
                        leaderboardButton = PvpDivisionsPanelTestObject.button_leaderboards_admiralDivision;
                        expectedText = new[] { @"5 star", @"ships", @"only", @"Common", @"Legendary", @"crew" };
                        break;
                }

                TextMeshProUGUI divisionDescription = PvpDivisionsPanelTestObject.guis_divisionRequirementsDescription[i];
                // Every fragment must appear as a substring anywhere in the description, in any
                // order, and the description object must also be active, visible and interactable.
                Q.assert.IsTrue(
                    divisionDescription.text.Contains(expectedText[0]) && 
                    divisionDescription.text.Contains(expectedText[1]) && 
                    divisionDescription.text.Contains(expectedText[2]) && 
                    divisionDescription.text.Contains(expectedText[3]) && 
                    divisionDescription.text.Contains(expectedText[4]) && 
                    divisionDescription.text.Contains(expectedText[5]) && 
                    Q.driver.IsActiveVisibleAndInteractable(divisionDescription.gameObject, false),
                    $"A Division module displays the limitations on ship and crew that can be fielded.");

                yield return StartCoroutine(Q.driver.Click(leaderboardButton, "Select Commander Division leaderboards button."));

                // The list is re-read from the test object on each pass so entries that appear
                // later are seen. The loop runs while timer is at most 15, which allows up to 16
                // one-second waits.
                var timer = 0;
                var maxTime = 15;
                var rankedPlayers = PvpDivisionsPanelTestObject.objs_leaderboardRankedPlayers;
                while(!rankedPlayers.Any() && timer <= maxTime)
                {
                    rankedPlayers = PvpDivisionsPanelTestObject.objs_leaderboardRankedPlayers;
                    yield return StartCoroutine(Q.driver.WaitRealTime(1));
                    timer++;
                }

                Q.assert.IsTrue(rankedPlayers.Any() && Q.driver.IsActiveVisibleAndInteractable(rankedPlayers.First(), false), "Leaderboard should display ranked players.");
                Q.assert.IsTrue(!string.IsNullOrEmpty(PvpDivisionsPanelTestObject.GetPlayerName(rankedPlayers.First())), "Player names should be visible.");
                // An avatar whose image name is this default sprite name counts as not rendered.
                Q.assert.IsTrue(PvpDivisionsPanelTestObject.GetPlayerAvatarImageName(rankedPlayers.First()) != "shape_starfleet_logo", "Player avatars should render.");

                GameObject shipInfoButton = PvpDivisionsPanelTestObject.GetPlayerShipInfoButton(rankedPlayers.First());
                Q.assert.IsActiveVisibleAndInteractable(shipInfoButton, "Ship Info button should be visible for players.");

                yield return StartCoroutine(Q.driver.Click(shipInfoButton, "Ship Info button can be accessed for a player."));
                // 5 is passed as the wait limit, shorter than the 30 used for other panels.
                yield return StartCoroutine(Q.game.WaitForPanel(typeof(ItemInfoPopup), 5));

                Q.assert.IsTrue(ItemInfoPopupTestObject.objs_shipBattleActions.Any() && Q.driver.IsActiveVisibleAndInteractable(ItemInfoPopupTestObject.objs_shipBattleActions.First(), false), "Ships abilities should be visible.");
                Q.assert.IsActiveVisibleAndInteractable(ItemInfoPopupTestObject.obj_shipAdvancedStats, "Ship stats should be visible.");

                yield return StartCoroutine(Q.driver.Click(ItemInfoPopupTestObject.button_dismiss, "Selecting area outside info popup should close the info popup."));

                // Only the Commander pass checks Your Rank. There, exactly one listed entry must
                // lack a usable ship info button, and that entry is taken as the player's own row.
                // The Captain and Admiral passes instead expect the tab text to read "Unranked".
                if(i == 0)
                {
                    yield return StartCoroutine(Q.driver.Click(PvpDivisionsPanelTestObject.button_yourRank, "Select Your Rank tab."));
                    Q.assert.IsTrue(PvpDivisionsPanelTestObject.objs_leaderboardRankedPlayers.FindAll(x => !Q.driver.IsActiveVisibleAndInteractable(PvpDivisionsPanelTestObject.GetPlayerShipInfoButton(x), false)).Count == 1, "The player's ranking cannot be found.");
                    yield return StartCoroutine(Q.driver.Click(PvpDivisionsPanelTestObject.button_topRank, "Select Top Rank tab."));
                }
                else
                {
                    // Searches within the Your Rank button for a child named tab_text. The check
                    // below tests for null before reading its TextMeshProUGUI text.
                    GameObject tabText = Q.driver.FindIn(PvpDivisionsPanelTestObject.button_yourRank, By.Name, "tab_text");
                    Q.assert.IsTrue(tabText != null && tabText.GetComponent<TextMeshProUGUI>() != null && tabText.GetComponent<TextMeshProUGUI>().text == "Unranked", $"The \"Your Ranking\" tab should say \"Unranked\" for the {divisions[i]} division.");
                }

                // Passing the component to IsTrue relies on Unity's implicit bool conversion for
                // UnityEngine.Object, which is false for a null or destroyed object.
                PvpRewardListItem rankedRewardDisplay = PvpDivisionsPanelTestObject.list_possibleRewardsAtListedRanks.First();
                Q.assert.IsTrue(rankedRewardDisplay, "Ranked rewards are visible next to leaderboards.");
                Q.assert.IsTrue(rankedRewardDisplay.rankedTitle.text.Contains("Top"), "Ranked rewards show Top percentage of players eligible for this reward.");
                Q.assert.IsTrue(rankedRewardDisplay.rankedSubTitle.text.Contains("Rank"), "Ranked rewards show actual ranks eligible for this reward.");
                Q.assert.IsActiveVisibleAndInteractable(rankedRewardDisplay.rewardBg, "Ranked rewards show reward image.");
                yield return StartCoroutine(Q.driver.Click(rankedRewardDisplay.rewardBg.gameObject, "Select Reward."));
                Q.assert.IsActiveVisibleAndInteractable(ItemInfoPopupTestObject.obj_itemInfo, "Popup appears to display extra reward details.");
                
                // Top Rank is clicked first, and the info popup is then dismissed. The check after
                // the dismiss passes true as a third argument for the popup's disappearance.
                yield return StartCoroutine(Q.driver.Click(PvpDivisionsPanelTestObject.button_topRank, "Select Top Rank tab."));
                yield return StartCoroutine(Q.driver.Click(ItemInfoPopupTestObject.button_dismiss, "Selecting area outside info popup should close the info popup."));

                Q.assert.IsActiveVisibleAndInteractable(ItemInfoPopupTestObject.obj_itemInfo, "Popup disappears when selecting screen outside of content.", true);

                // Back and then close leave the divisions panel, which is the state the next
                // pass's HUD click starts from.
                yield return StartCoroutine(Q.driver.Click(PvpDivisionsPanelTestObject.button_back, "Select back button."));
                yield return StartCoroutine(Q.driver.Click(PvpDivisionsPanelTestObject.button_close, "Select close button."));
            }
        }

        /// <summary>
        /// Dismisses a leftover item info popup, using TryClick with 1, only when its primary
        /// object is not null. When no popup is present, nothing is clicked.
        /// </summary>
        [TearDown]
        public IEnumerator TearDown()
        {
            if (ItemInfoPopupTestObject.primary != null) 
                yield return StartCoroutine(Q.driver.TryClick(ItemInfoPopupTestObject.button_dismiss, 1));
        }
    }
}
