/*
 * Drives the Gauntlet feature end to end through the Q automation helpers, reading player balances
 * from GameMaster. Class setup funds the player, starts a gauntlet and grants five upgraded crew,
 * recording each in Crew; per-test SetUp closes any open Gauntlet panel and reopens it from the
 * HUD. Guantlet_CanJoin seeds opponents, checks the trait labels, fills the roster from Crew and
 * enters the gauntlet, and the other tests declare a dependency on it. The opponent test fights
 * contests until one ends without a revive offer and checks that single reward. The completion
 * test ends the gauntlet by command, opens every reward box and compares the tallied rewards with
 * the balances taken beforehand.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TrilleonAutomation;
using I2.Loc;
using Scm.ServerChannel;


namespace TrilleonAutomation
{	
	/// <summary>
	/// Test class holding the gauntlet suite; the Crew list built in SetUpClass is the only state
	/// shared between its methods.
	/// </summary>
	[AutomationClass]
	public class GuantletTests : MonoBehaviour 
	{	
        /// <summary>
        /// Classifies a reward read from the reward popup; the opponent and completion tests start
        /// at Credits and switch it per branch, and only Item and Crew later select a
        /// VerifyPurchasesOrRewards call.
        /// </summary>
        private enum RewardType { Chronitons, Credits, Merits, Item, Crew };

		// the crew list is used to preload the player with legendaries
        List<KeyValuePair<string, KeyValuePair<string, string>>> Crew = new List<KeyValuePair<string, KeyValuePair<string, string>>>();
		
		/* ------------------------------------------------------------------------- +
		 |                MANAGEMENT (Setup/Teardown) METHODS                        |
		 + ------------------------------------------------------------------------- */
			
		[SetUpClass]
		public IEnumerator SetUpClass()
		{
            // preload the player with legendaries
            string name = string.Empty;
            // The same level string is stored with every Crew entry below, so each recorded crew
            // member carries "100".
            string level = "100";

            // Dilithium is topped up only when under 1000, and this happens before StartGuantlet
            // so the balance is in place when the gauntlet is started.
            if (GameMaster.Dilithium < 1000)
            {
                // The Grant sets only Dilithium, so GrantPlayer receives a single currency amount
                // of 1000.
                var grant = new Grant();
                grant.Dilithium = 1000;
                yield return StartCoroutine(Q.game.commands.GrantPlayer(grant));
            }
            // Starts the gauntlet by command before any crew is granted; Guantlet_CanJoin later
            // relies on this gauntlet existing when it seeds opponents.
            yield return StartCoroutine(Q.game.commands.StartGuantlet());

			// moset
            string crewSymbol = "moset_crew";
            name = "Moset";
            // Each entry maps a crew symbol to a (display name, level) pair; FillCrewRoster in
            // Guantlet_CanJoin reads this list, so the roster it fills stays empty unless this
            // setup has run first.
            Crew.Add(new KeyValuePair<string, KeyValuePair<string, string>>(crewSymbol, new KeyValuePair<string, string>(name, level)));

			// The symbol just recorded is granted through the helper with the arguments 5 and 100;
			// the four crew that follow repeat this same add-then-grant pair.
			yield return StartCoroutine(Q.help.GrantUpgradedCrewWithWideTraitCoverage(crewSymbol, 5, 100));

			// seven
            crewSymbol = "seven_bluegreyshoulders_crew";
            name = "Seven";
            Crew.Add(new KeyValuePair<string, KeyValuePair<string, string>>(crewSymbol, new KeyValuePair<string, string>(name, level)));

			yield return StartCoroutine(Q.help.GrantUpgradedCrewWithWideTraitCoverage(crewSymbol, 5, 100));

			// daystrom
            crewSymbol = "daystrom_crew";
            name = "Daystrom";
            Crew.Add(new KeyValuePair<string, KeyValuePair<string, string>>(crewSymbol, new KeyValuePair<string, string>(name, level)));

			yield return StartCoroutine(Q.help.GrantUpgradedCrewWithWideTraitCoverage(crewSymbol, 5, 100));

			// sulan
            crewSymbol = "sulan_crew";
            name = "Sulan";
            Crew.Add(new KeyValuePair<string, KeyValuePair<string, string>>(crewSymbol, new KeyValuePair<string, string>(name, level)));

			yield return StartCoroutine(Q.help.GrantUpgradedCrewWithWideTraitCoverage(crewSymbol, 5, 100));

			// riker
            crewSymbol = "riker_admiral_crew";
            name = "Riker";
            Crew.Add(new KeyValuePair<string, KeyValuePair<string, string>>(crewSymbol, new KeyValuePair<string, string>(name, level)));

			yield return StartCoroutine(Q.help.GrantUpgradedCrewWithWideTraitCoverage(crewSymbol, 5, 100));
        }
		
		
		/// <summary>
		/// Runs before each test that does not opt out; closing an open panel first means the HUD
		/// click below reopens the Gauntlet from a closed state, and TryClick with a half-second
		/// wait is used for both clicks.
		/// </summary>
		[SetUp]
		public IEnumerator SetUp()
		{
            // Ensure the Gauntlet panel starts closed
            if (GauntletPanelTestObject.primary != null)
            {
                yield return StartCoroutine(Q.driver.TryClick(GauntletPanelTestObject.button_close, .5f));
            }
            // Start opening Gauntlet
			yield return StartCoroutine(Q.driver.TryClick(HUDTestObject.button_gauntlet, .5f));
		}

        #region "Full Gauntlet Completion"

        /// <summary>
        /// Tagged for both the SMOKETEST and Gauntlet categories; the other Gauntlet tests name
        /// this one in DependencyWeb because they expect an entered gauntlet.
        /// </summary>
        [Automation("SMOKETEST")]
        [Automation("Gauntlet")]
		public IEnumerator Guantlet_CanJoin()
		{
			// seed the Gauntlet to make it ready, we must have 5 opponents available at all times
			// if they don't already exist it will generate them
			// configure the gauntlet the way we want it
			yield return StartCoroutine(Q.game.commands.SeedGuantlet());
			// Opening crew select only after seeding, then waiting up to 30 seconds for
			// GauntletPanel and one more real second, gives the trait labels time to be populated
			// before they are read.
			yield return StartCoroutine(Q.driver.Click(GauntletPanelTestObject.button_selectCrew, "Click Select Crew button.", 20f));
			yield return StartCoroutine(Q.game.WaitForPanel(typeof(GauntletPanel), 30f));
            yield return StartCoroutine(Q.driver.WaitRealTime(1f));
            //  Get list of traits for the gauntlet
            var traits = GauntletPanelTestObject.objs_traitsAboveCrewSelect;
            // Verify that there are traits in the list above crew select slots
            Q.assert.IsActiveVisibleAndInteractable(traits, "Traits for the current Guantlet should be visible above the crew slots when choosing crew.");

            // Get and verify that each list item has a value
            List<string> activeTraits = new List<string>();
			// Each TextMeshProUGUI under the trait objects adds its text to activeTraits and must
			// be non-empty; activeTraits becomes the reference list the crew cards are compared
			// against below.
			for (int i = 0; i < traits.ToComponenentList<TMPro.TextMeshProUGUI>().Count; i++)
            {
                activeTraits.Add(traits.ToComponenentList<TMPro.TextMeshProUGUI>()[i].text);
				Q.assert.IsTrue(!string.IsNullOrEmpty(traits.ToComponenentList<TMPro.TextMeshProUGUI>()[i].text), "Verify that traits are enumerated for this Guantlet.");
            }

            // Get the list of text fields in the crew card buttons.
            List<CrewCard> crewCards = GauntletPanelTestObject.crewCards_all;
            // Verify values on crew cards to identify matching traits are intended.
			for (int c = 0; c < crewCards.Count; c++)
            {
                // A card's trait text is a comma-separated list; for example "Doctor,Human" splits
                // into two entries, while empty pieces are dropped by RemoveNullAndEmpty.
                string matchingTraits = crewCards[c].traitTxt.text;
                List<string> matchingTraitsList = matchingTraits.Split(',').ToList().RemoveNullAndEmpty().ToList();
                // The card must list at most three matching traits; an empty trait text gives a
                // zero count and skips the mismatch check below.
                Q.assert.IsTrue(matchingTraitsList.Count <= 3 && matchingTraitsList.Count >= 0, string.Format("Crew {0} should have between 0 and 3 matching traits for the Gauntlet", crewCards[c].name));

                if (!string.IsNullOrEmpty(matchingTraits))
                {
                    // mismatches starts as one space so Trim yields an empty string when nothing
                    // is added; for example a card trait "Doctor" absent from activeTraits makes
                    // it " Doctor ", which trims to "Doctor" and fails the assert.
                    string mismatches = " ";
                    for (int t = 0; t < matchingTraitsList.Count; t++)
                    {
                        // Entries are compared exactly as split, with no trimming, against the
                        // labels collected from the trait list above the crew slots.
                        if (!activeTraits.Contains(matchingTraitsList[t])) mismatches += matchingTraitsList[t] + " ";
                    }
                    Q.assert.IsTrue(string.IsNullOrEmpty(mismatches.Trim()), string.Format("The Gauntlet shows the relevant traits as \"{0}\", and {1} shows the trait(s) \"{2}\". Any mismatched traits found [\"{3}\"].",
                        string.Join(", ", activeTraits.ToArray()), crewCards[c].name, string.Join(", ", matchingTraitsList.ToArray()), mismatches));
                }
            }

            // Put crew on crew slots
            yield return StartCoroutine(GauntletPanelTestObject.steps.FillCrewRoster(Crew));
            // Get the list of text fields showing crit chance on completed crew slots.
            Q.assert.IsActiveVisibleAndInteractable(GauntletPanelTestObject.items_crewCritChances, "All filled crew slot crit chances should be visible.");
            // Verify values on complete crew slots showing crit chance of chosen crew.
			for (int c = 0; c < GauntletPanelTestObject.items_crewCritChances.Count; c++)
            {
                // Each filled slot's crit chance text is read through the panel helper; the assert
                // passes only when that text ends in the characters 5%, such as 15% or 25%.
                string critText = GauntletPanelTestObject.GetCritChanceFromSelectedCrew(GauntletPanelTestObject.items_crewCritChances[c]);
                Q.assert.IsTrue(critText.EndsWith("5%"), string.Format("All crit chances should have a percentage value, and that value should be a multiple of five. Current crew slot shows {0}",critText));
            }

			// Entering the gauntlet follows roster filling and the crit checks, then the Engage
			// button is awaited for up to 20 seconds before it is clicked.
			yield return StartCoroutine(Q.driver.Click(GauntletPanelTestObject.button_enterGaunlet, "Click Enter Gauntlet button.", 20f));

            // Wait for Engage button
            yield return StartCoroutine(Q.driver.WaitForCondition(GauntletPanelTestObject.button_engageGauntlet, Condition.IsActiveVisibleAndInteractable, string.Empty, "Wait for Engage button.", 20f, false));
            
            // After Engage, either the waiting state or the Find Opponents button is expected to
            // appear.
            yield return StartCoroutine(Q.driver.Click(GauntletPanelTestObject.button_engageGauntlet, "Click Engage button.", 20f));

            // Check for Waiting Panel, then Find Opponents should be present
            
            if (Q.driver.IsActiveVisibleAndInteractable(GauntletPanelTestObject.obj_waitingState, false))
            {
                // One close-and-reopen of the panel is tried before giving up, so a waiting state
                // that clears on refresh does not fail the class.
                yield return StartCoroutine(Q.driver.TryClick(GauntletPanelTestObject.button_close, .5f));
                yield return StartCoroutine(Q.driver.TryClick(HUDTestObject.button_gauntlet, .5f));
                if (Q.driver.IsActiveVisibleAndInteractable(GauntletPanelTestObject.obj_waitingState, false))
                {
                    string message = "Waiting panel has appeared. Commands to simulate a full, active gauntlet failed. Skipping all Gauntlet tests.";
                    // Marking the whole class for automatic failure before skipping means the
                    // dependent Gauntlet tests fail as well, rather than running against a
                    // gauntlet that never opened.
                    Q.assert.MarkTestForAutomaticFailure(FailType.Class, typeof(GuantletTests), message);
                    Q.assert.Skip(message);
                }
            }
            
            // Final check that the joined gauntlet offers Find Opponents within 20 seconds, which
            // the opponent test clicks first.
            yield return StartCoroutine(Q.driver.WaitForCondition(GauntletPanelTestObject.button_findOpponents, Condition.IsActiveVisibleAndInteractable, string.Empty, "Verify that Find Opponents button appears.", 20f, false));
		}

        /// <summary>
        /// Depends on Guantlet_CanJoin having entered the gauntlet, since its first step clicks
        /// Find Opponents.
        /// </summary>
        [Automation("SMOKETEST")]
        [Automation("Gauntlet")]
        [DependencyWeb("Guantlet_CanJoin")]
        public IEnumerator Guantlet_Opponent_CanDefeat()
		{
			// open opponent panel and select an opponent
			yield return StartCoroutine(Q.driver.Click(GauntletPanelTestObject.button_findOpponents, "Click Find Opponents button.", 20f));
            // Balances are captured before any contest so each currency reward can be checked as
            // start plus amount after it is claimed.
            int current_credits = GameMaster.Credits;
            int current_merits = GameMaster.Merits;
            int current_chrons = GameMaster.Chronitons;
            // Counts portal pulls from the reward; stays zero unless the reward title mentions
            // Portal, and the Time Portal check at the end runs only when it is above zero.
            int awarded_portal_pulls = 0;
            yield return StartCoroutine(Q.game.WaitForPanel(typeof(GauntletOpponentsPanel), 30f));
			
            //  I want to defeat someone, this is a win test
            bool successfulContest = false;
            // The loop runs while tries is at most maxTries and tries grows only when a revive is
            // offered; after a revive brings tries to 11 the loop ends and the warning below
            // fires.
            int maxTries = 10;
            int tries = 0;
            while (!successfulContest && maxTries >= tries)
            {
                // Each attempt engages a randomly chosen opponent card, so repeated attempts may
                // face different opponents.
                yield return StartCoroutine(Q.driver.Click(GauntletOpponentsPanelTestObject.GetButtonFromOpponentCard(GauntletOpponentsPanelTestObject.objs_opponentCards.Random()), "Click an opponent card's engage button.", 20f));
                
                yield return StartCoroutine(Q.game.WaitForPanel(typeof(ContestPanel), 30f));

                // The helper may return null when no crew card is judged able to win; a random
                // crew card is used then so the contest still proceeds.
                GameObject crewToUse = ContestPanelTestObject.GetRandomCrewThatCanWinCurrentContest();
                if (crewToUse == null) crewToUse = ContestPanelTestObject.items_crewCard.Random().gameObject;
                
                // make the first contest
                yield return StartCoroutine(Q.driver.Click(crewToUse, "Select a crew to engage in current contest.", 20f));
                yield return StartCoroutine(Q.driver.Click(ContestPanelTestObject.button_engage, "Select Engage to begin contest.", 20f));

                //  Wait for contest completion
                yield return StartCoroutine(Q.driver.WaitForCondition(ContestPanelTestObject.button_continue, Condition.IsActiveVisibleAndInteractable, string.Empty, "Wait for Contest to complete.", 20f, false));
                // Continue acknowledges the contest result; the revive button appearing afterwards
                // is what marks a loss here.
                yield return StartCoroutine(Q.driver.Click(ContestPanelTestObject.button_continue, "Select Continue button to acknowledge contest results.", 20f));

                // If Revival is offered, revive lost crew and ignore fatigue.
                if (Q.driver.IsActiveVisibleAndInteractable(ContestPanelTestObject.button_revive, false))
                {
                    // A loss is handled by reviving through the purchase popup and acknowledging
                    // the debuff, which returns to opponent selection for another attempt.
                    yield return StartCoroutine(Q.driver.Click(ContestPanelTestObject.button_revive, "Select Revive button to revive lost crew.", 20f));
                    yield return StartCoroutine(Q.driver.Click(PurchasePopupPanelTestObject.button_confirm, "Confirm purchase of crew revival.", 20f));
                    yield return StartCoroutine(Q.driver.Click(ContestPanelTestObject.button_acknowledgeDebuff, "Select Continue button to acknowledge debuff/fatigue.", 20f));
                    tries += 1;
                }
                // Otherwise, success
                else
                {
                    // No revive offer is treated as a win and ends the loop.
                    successfulContest = true;
                }
            }
            // Log why we may have failed
            if (maxTries < tries)
            {
                // This is only a warning, so the test goes on to the trophy and reward steps even
                // when every attempt was a defeat.
                Q.assert.Warn(string.Format("Tried {0} times to win in a Gauntlet match. All attempts were defeats. This isn't necessarilly a problem, but given the fully fused and levelled legendaries used, it would be expected to win one Contest given 10 attempts.", maxTries.ToString()));
            }

            // The trophy results screen must be dismissed before the reward can be opened.
            yield return StartCoroutine(Q.driver.Click(ContestPanelTestObject.button_continueTrophiesResults, "Select Continue button to acknowledge trophy earnings.", 20f));

			// claim rewards
			// verify rewards were fair
            RewardType rewardType = RewardType.Credits;
            // Opening the reward shows the special reward popup, whose amount, title and image
            // file name drive the classification below.
            yield return StartCoroutine(Q.driver.Click(ContestPanelTestObject.button_acceptReward, "Select Open button to receive reward.", 20f));
            // amount comes from the popup's amount text via ToInt and name from the item's image
            // file name; currencies are matched by title, items and crew by image name.
            int amount = SpecialRewardPopupTestObject.gui_rewardAmount.text.ToInt();
            string name = SpecialRewardPopupTestObject.string_itemsUniqueImageFileName;
            // Branch order matters: the title is tested for Credits, Merits, Chronitons and Portal
            // before the image name is inspected, so a name containing "crew" under a Credits
            // title is still counted as credits.
            if (SpecialRewardPopupTestObject.gui_rewardTitle.text.ContainsOrEquals("Credits"))
            {
                Q.assert.IsTrue(amount + current_credits == GameMaster.Credits, string.Format("Reward of {0} credits should increase player's credit total to {1}, and the current total is {2}.",
                    amount, amount + current_credits, GameMaster.Credits));
            }
            else if (SpecialRewardPopupTestObject.gui_rewardTitle.text.ContainsOrEquals("Merits"))
            {
                rewardType = RewardType.Merits;
                Q.assert.IsTrue(amount + current_merits == GameMaster.Merits, string.Format("Reward of {0} merits should increase player's merits total to {1}, and the current total is {2}.", 
                    amount, amount + current_merits, GameMaster.Merits));
            }
            else if (SpecialRewardPopupTestObject.gui_rewardTitle.text.ContainsOrEquals("Chronitons"))
            {
                rewardType = RewardType.Chronitons;
                Q.assert.IsTrue(amount + current_chrons == GameMaster.Chronitons, string.Format("Reward of {0} chronitons should increase player's chroniton total to {1}, and the current total is {2}.",
                    amount, amount + current_chrons, GameMaster.Chronitons));
            }
            else if (SpecialRewardPopupTestObject.gui_rewardTitle.text.ContainsOrEquals("Portal"))
            {
                // Title-matched Portal rewards leave rewardType at Credits; an amount of 3 adds 3
                // pulls, while an amount of 10 adds only 1.
                awarded_portal_pulls += amount > 5 ? 1 : amount;
            }
            else if (name.Contains("compon") || name.Contains("equipment"))
            {
                // Image names containing "compon" or "equipment" are items, checked before the
                // crew test so such a name is never treated as crew.
                rewardType = RewardType.Item;
            }
            else if (name.Contains("crew") || name.Contains("cm_"))
            {
                rewardType = RewardType.Crew;
            }
            else
            {
                // Any reward matching none of the branches fails the test with its amount and
                // image name.
                Q.assert.Fail(string.Format("The Contest reward of {0} \"{1}\" could not be identified as Merits, Credits, Items, or Crew.", amount, name));
            }
            yield return StartCoroutine(Q.driver.Click(ContestPanelTestObject.button_acknowledgeDebuff, "Select Continue button to acknowledge debuff/fatigue.", 20f));
            // The streak must read exactly "1" after this one win.
            Q.assert.IsTrue(GauntletPanelTestObject.gui_winStreak.text == "1", "Confirm that win streak now shows value of 1.");
            // Crew rewards are checked by image name alone; items pass null for crew and a single
            // (name, amount) pair.
            if (rewardType == RewardType.Crew) Q.help.VerifyPurchasesOrRewards(new List<string>() { name });
            else if (rewardType == RewardType.Item) Q.help.VerifyPurchasesOrRewards(null, new List<KeyValuePair<string, int>>() { new KeyValuePair<string, int>(name, amount) });

            if (awarded_portal_pulls > 0)
            {
                // 	Verify that number of free pulls in time portal matches the amount of pulls rewarded from gauntlet

                yield return StartCoroutine(Q.driver.Click(HUDTestObject.button_timePortal, "Select Time Portal HUD icon.", 20f));
                // Waits in one-second steps while the dabo button is missing or not yet visible,
                // with timer counting the waits against maxTimer of 15.
                int maxTimer = 15;
                int timer = 0;
                while (StoreFrontTestObject.button_open_dabo == null || !Q.driver.IsActiveVisibleAndInteractable(StoreFrontTestObject.button_open_dabo, false) && timer <= maxTimer)
                {
                    yield return StartCoroutine(Q.driver.WaitRealTime(1f));
                    timer += 1;
                }
                
                int freePulls = 0;
                int freePullValue = 0;
                // Free pulls are summed from three store labels and a label that does not parse as
                // an integer adds nothing; for example texts "1", "Buy" and "2" give 3.
                if (int.TryParse(StoreFrontTestObject.gui_buy_crew_standard_single.text, out freePullValue)) freePulls += freePullValue;
                if (int.TryParse(StoreFrontTestObject.gui_buy_crew_standard_ten.text, out freePullValue)) freePulls += freePullValue;
                if (int.TryParse(StoreFrontTestObject.gui_free_buy_crew_premium_single.text, out freePullValue)) freePulls += freePullValue;

                // The check uses at least rather than equality, so free pulls already on the
                // account do not fail it.
                Q.assert.IsTrue(freePulls >= awarded_portal_pulls, string.Format("The number of awarded Portal pulls ({0}) should match the number of free pulls ({1}) offered in the Time Portal.", awarded_portal_pulls, freePulls));
            }
            yield return null;
		}

        /// <summary>
        /// Depends on Guantlet_CanJoin, since the landing page with Find Opponents, rank and streak
        /// exists only for an entered gauntlet.
        /// </summary>
        [Automation("Gauntlet")]
        [Automation("SMOKETEST")]
        [DependencyWeb("Guantlet_CanJoin")]
        public IEnumerator Guantlet_LandingPage_DisplaysExpectedDetails()
		{
			// verify that gauntlet landing page displays leaderboard, the find opponents button, rank, 
			// timer, trophy total, streak count, info button
            yield return StartCoroutine(Q.game.WaitForPanel(typeof(GauntletPanel), 3f));
			// The leaderboard must hold exactly 10 rank items and the first must be visible;
			// First() is called only when the count check passes, because && stops at a false left
			// side.
			Q.assert.IsTrue(GauntletPanelTestObject.objs_leaderboardRankItem.Count == 10 && Q.driver.IsActiveVisibleAndInteractable(GauntletPanelTestObject.objs_leaderboardRankItem.First(), false), "Confirm that Gauntlet landing displays leaderboard.");
			Q.assert.IsTrue(Q.driver.IsActiveVisibleAndInteractable(GauntletPanelTestObject.button_findOpponents, false), "Confirm that Find Opponents button is visible.");
			Q.assert.IsTrue(Q.driver.IsActiveVisibleAndInteractable(GauntletPanelTestObject.gui_rank, false), "Confirm that rank is visible.");
			Q.assert.IsTrue(Q.driver.IsActiveVisibleAndInteractable(GauntletPanelTestObject.gui_trophies, false), "Confirm that trophies count is visible.");
			Q.assert.IsTrue(Q.driver.IsActiveVisibleAndInteractable(GauntletPanelTestObject.gui_timeRemaining, false), "Confirm that timer is visible.");
			Q.assert.IsTrue(Q.driver.IsActiveVisibleAndInteractable(GauntletPanelTestObject.gui_winStreak, false), "Confirm that win streak is visible.");
			// open info panel
			yield return StartCoroutine(Q.driver.Click(GauntletPanelTestObject.button_info, "Select Info icon button.", 20f));
			// Clicking Info switches the panel to its info state, where exactly three gauntlet
			// traits are expected.
			Q.assert.IsTrue(Q.driver.IsActiveVisibleAndInteractable(GauntletPanelTestObject.obj_infoState, false), "Confirm that info panel is visible.");
			Q.assert.IsTrue(GauntletPanelTestObject.objs_infoTraits.Count == 3, "Confirm that Gauntlet's traits are visible.");
			// Going back from the info state returns the panel to the landing view.
			yield return StartCoroutine(Q.driver.Click(GauntletPanelTestObject.button_infoBack, "Select Info back button.", 20f));
        }
		
		/// <summary>
		/// Reads only the HUD pip, so it needs no panel interaction; it depends on the joined
		/// gauntlet for the pip to show pending actions.
		/// </summary>
		[Automation("Gauntlet")]
        [DependencyWeb("Guantlet_CanJoin")]
        [TestRunnerFlag(TestFlag.DisregardSetUpTest)]
        [Automation("SMOKETEST")]
        public IEnumerator Guantlet_HudIconPips_Appear()
        {
            // The pip must be visible and its text, converted by ToInt, above zero; a pip showing
            // "0" fails.
            Q.assert.IsTrue(Q.driver.IsActiveVisibleAndInteractable(HUDTestObject.gui_gauntletNotificationPip, false) && HUDTestObject.gui_gauntletNotificationPip.text.ToInt() > 0
            , "Confirm that Gauntlet HUD button displays a pip notification representing the number of actions that can currently be taken in the Gauntlet.");

            yield return null;
        }

		/// <summary>
		/// Depends on Guantlet_CanJoin and ends that gauntlet, so it must come after the other
		/// tests that use the running gauntlet.
		/// </summary>
		[Automation("SMOKETEST")]
        [Automation("Gauntlet")]
        [DependencyWeb("Guantlet_CanJoin")]
        [TestRunnerFlag(TestFlag.DisregardSetUpTest)]
		public IEnumerator Guantlet_Completed_Rewards_CanCollect()
		{
			// end the Gauntlet though commands
			// open Gauntlet HUD element that has reward pip
			// verify that the end state/winner details are proper on reward state
			// claim rewards
			// verify rewards were fair
            int current_credits = GameMaster.Credits;
            // Each currency keeps a start value and a running awarded sum; for example boxes of
            // 100 and 50 credits make awarded_credits 150, and Credits must equal the start plus
            // 150 after the loop.
            int awarded_credits = 0;
            int current_merits = GameMaster.Merits;
            int awarded_merits = 0;
            int current_chrons = GameMaster.Chronitons;
            int awarded_chrons = 0;
            int awarded_portal_pulls = 0;
            // rewardType is set only inside the item and crew branches that add to rewards;
            // currency and portal boxes add nothing to that list.
            RewardType rewardType = RewardType.Credits;

            // After EndGuantlet the panel is closed if open and reopened from the HUD so it shows
            // the reward state rather than the earlier view.
            yield return StartCoroutine(Q.game.commands.EndGuantlet());
                if (GauntletPanelTestObject.primary != null)
                {
                    yield return StartCoroutine(Q.driver.TryClick(GauntletPanelTestObject.button_close, .5f));
                }
                yield return StartCoroutine(Q.driver.TryClick(HUDTestObject.button_gauntlet, .5f));
            // The reward state must be visible before claiming; the claim button leads to a
            // sequence of boxes opened one by one.
            Q.assert.IsTrue(Q.driver.IsActiveVisibleAndInteractable(GauntletPanelTestObject.obj_rewardState, false), "Confirm that Gauntlet has ended and rewards are offered.");
            // Click to claim rewards
            yield return StartCoroutine(Q.driver.Click(GauntletPanelTestObject.button_rewardState_claim, "Select Claim Rewards button.", 20f));

            // Verify and claim that rewards are valid and fair
            List<KeyValuePair<RewardType, KeyValuePair<string, int>>> rewards = new List<KeyValuePair<RewardType, KeyValuePair<string, int>>>();
            // Boxes are opened for as long as the Open Box button stays visible; a half-second
            // real-time wait lets the popup fill before its amount and title are read.
            while (Q.driver.IsActiveVisibleAndInteractable(GauntletPanelTestObject.button_rewardState_openBox, false))
            {
                yield return StartCoroutine(Q.driver.Click(GauntletPanelTestObject.button_rewardState_openBox, "Select Open Box button.", 20f));
                yield return StartCoroutine(Q.driver.WaitRealTime(.5f));
                int amount = SpecialRewardPopupTestObject.gui_rewardAmount.text.ToInt();
                string name = SpecialRewardPopupTestObject.string_itemsUniqueImageFileName;
                if (SpecialRewardPopupTestObject.gui_rewardTitle.text.ContainsOrEquals("Credits"))
                {
                    awarded_credits += amount;
                }
                else if (SpecialRewardPopupTestObject.gui_rewardTitle.text.ContainsOrEquals("Merits"))
                {
                    rewardType = RewardType.Merits;
                    awarded_merits += amount;
                }
                else if (SpecialRewardPopupTestObject.gui_rewardTitle.text.ContainsOrEquals("Chronitons"))
                {
                    rewardType = RewardType.Chronitons;
                    awarded_chrons += amount;
                }
                else if (SpecialRewardPopupTestObject.gui_rewardTitle.text.ContainsOrEquals("Portal"))
                {
                    // If more than 5 pulls are offered as a reward in the Gauntlet, a discounted chest is awarded.
                    // If less than 5 pulls are offered, the reward is an actual quantity of time portal pulls.
                    // The Test should track this and check for that quantity of pulls offered in the time portal after
                    // the gauntlet is complete.
                    awarded_portal_pulls += amount > 5 ? 1 : amount;
                }
                else
                {
                    // Reached only when the title matches no currency or portal; the image name
                    // then decides between item and crew, and the pair (name, amount) is stored
                    // under that type.
                    if (name.Contains("compon") || name.Contains("equipment"))
                    {
                        rewardType = RewardType.Item;
                    }
                    else if (name.Contains("crew") || name.Contains("cm_"))
                    {
                        rewardType = RewardType.Crew;
                    }
                    else
                    {
                        Q.assert.Fail(string.Format("The Contest reward of {0} \"{1}\" could not be identified as Merits, Credits, Items, or Crew.", amount, name));
                    }
                    rewards.Add(new KeyValuePair<RewardType, KeyValuePair<string, int>>(rewardType, new KeyValuePair<string, int>(name, amount)));
                }
                // Waits up to 15 seconds for the reward title before checking again whether
                // another box remains.
                yield return StartCoroutine(Q.driver.WaitForCondition(SpecialRewardPopupTestObject.gui_rewardTitle, Condition.IsActiveVisibleAndInteractable, string.Empty, "Reward did not appear when opening chest.", 15f, true));
            }

            // Verify that Credits were rewarded correctly
            Q.assert.IsTrue(awarded_credits + current_credits == GameMaster.Credits, string.Format("Reward of {0} credits should increase player's credit total to {1}, and the current total is {2}.",
                awarded_credits, awarded_credits + current_credits, GameMaster.Credits));
            // Verify that Merits were rewarded correctly
            Q.assert.IsTrue(awarded_merits + current_merits == GameMaster.Merits, string.Format("Reward of {0} merits should increase player's merit total to {1}, and the current total is {2}.",
                awarded_merits, awarded_merits + current_merits, GameMaster.Merits));
            // Verify that Chronitons were rewarded correctly
            Q.assert.IsTrue(awarded_chrons + current_chrons == GameMaster.Chronitons, string.Format("Reward of {0} chronitons should increase player's chroniton total to {1}, and the current total is {2}.",
                awarded_chrons, awarded_chrons + current_chrons, GameMaster.Chronitons));
            // Close the Gauntlet panel
            yield return StartCoroutine(Q.driver.TryClick(GauntletPanelTestObject.button_close, .5f));
            // Verify that Crew was rewarded correctly
            List<KeyValuePair<RewardType, KeyValuePair<string, int>>> checkList = new List<KeyValuePair<RewardType, KeyValuePair<string, int>>>(); 
            // Only the first crew reward's name is passed for verification, even when several crew
            // boxes were opened.
            checkList = rewards.FindAll(x => x.Key == RewardType.Crew);
            if (checkList.Any())
            {
                // the crew avatar is displayed to confirm proper award, so as long as that shows we are good to go
                Q.help.VerifyPurchasesOrRewards(new List<string>() { checkList.First().Value.Key });
            }

            // Verify that items were rewarded correctly
            checkList = rewards.FindAll(x => x.Key == RewardType.Item);
            if (checkList.Any())
            {
                // Every item reward is passed as a list of (name, amount) pairs, with null in the
                // crew position.
                Q.help.VerifyPurchasesOrRewards(null, checkList.ExtractListOfValuesFromKeyValList());
            }

            if (awarded_portal_pulls > 0)
            {
                // 	Verify that number of free pulls in time portal matches the amount of pulls rewarded from gauntlet

                yield return StartCoroutine(Q.driver.Click(HUDTestObject.button_timePortal, "Select Time Portal HUD icon.", 20f));
                // Same store polling as in the opponent test: one-second waits while the dabo
                // button is missing or not yet visible, timer counted against maxTimer.
                int maxTimer = 15;
                int timer = 0;
                while (StoreFrontTestObject.button_open_dabo == null || !Q.driver.IsActiveVisibleAndInteractable(StoreFrontTestObject.button_open_dabo, false) && timer <= maxTimer)
                {
                    yield return StartCoroutine(Q.driver.WaitRealTime(1f));
                    timer += 1;
                }

                int freePulls = 0;
                int freePullValue = 0;
                // Labels that fail int.TryParse contribute nothing, so the sum counts only numeric
                // free-pull texts.
                if (int.TryParse(StoreFrontTestObject.gui_buy_crew_standard_single.text, out freePullValue)) freePulls += freePullValue;
                if (int.TryParse(StoreFrontTestObject.gui_buy_crew_standard_ten.text, out freePullValue)) freePulls += freePullValue;
                if (int.TryParse(StoreFrontTestObject.gui_free_buy_crew_premium_single.text, out freePullValue)) freePulls += freePullValue;

                // Passes when free pulls in the store are at least the pulls counted from portal
                // boxes, where each box above 5 counts as 1.
                Q.assert.IsTrue(freePulls >= awarded_portal_pulls, string.Format("The number of awarded Portal pulls ({0}) should match the number of free pulls ({1}) offered in the Time Portal.", awarded_portal_pulls, freePulls));
            }
            yield return null;
		}
        #endregion

	}
}
