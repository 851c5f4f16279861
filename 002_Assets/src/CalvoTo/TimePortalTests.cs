/*
 * Drives the game UI through the Time Portal store screens and checks what each purchase grants
 * and costs. A class-level setup tops up currencies through console commands, skips the tutorial
 * for low-level captains and waits for Honor and Dilithium to read nonzero. Honor Hall tests
 * record the Honor balance, buy one offer through MakeHonorHallPurchase, verify the granted crew
 * or items, then assert that the balance dropped by a fixed price. Crew and boost pack tests go
 * through MakePackPurchase, which reads the reward list off the results panel and verifies it,
 * while the Dabo and Supply Kit tests script their own flows. TearDown answers any crew choice
 * prompt still open on the results panel.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using System;

namespace TrilleonAutomation
{
    [AutomationClass]
    public class TimePortalTests : MonoBehaviour
    {
        /// <summary>
        /// Chooses which store MakePackPurchase opens and which buy buttons it clicks. Its branches
        /// test BoostsAndKits and Crew, and a Crew value opens no sub-store because the crew buy
        /// buttons it clicks sit on the store front itself.
        /// </summary>
        private enum StoreType
        {
            BoostsAndKits, Crew, HonorHall, Dilithium
        }
        /// <summary>
        /// Honor balance recorded at the start of an Honor Hall test. The test later subtracts the
        /// current balance from it, so it must be set before MakeHonorHallPurchase runs.
        /// </summary>
        private int current_honor;
        /// <summary>
        /// Display name of the crew picked from a behold choice. MakeHonorHallPurchase fills it
        /// when isBehold is true and uses it to click that same choice. It stays empty until a
        /// behold purchase runs and keeps its value across tests.
        /// </summary>
        private string behold_selection_friendly_name = string.Empty;
        /// <summary>
        /// Portrait name of the picked behold crew, which the behold tests pass to the reward
        /// check. Like the display name, only a behold purchase writes it, so a behold test that
        /// reads it must call MakeHonorHallPurchase first.
        /// </summary>
        private string behold_selection_portrait_name = string.Empty;

        public TimePortalTests()
        {
        }

        /// <summary>
        /// Runs once before the class's tests. Each console command is followed by a 4 second
        /// real-time wait so that its balance change lands before the next command. The final loop
        /// polls once per second while Honor or Dilithium reads zero. timeWait counts from 15 down
        /// to -1, so the loop gives up after at most 16 polls, about 16 seconds, without failing.
        /// </summary>
        [SetUpClass(false)]
        public IEnumerator SetUpClass()
        {
            UnityConsoleBroker.SendCommand("honor", "999999");
            yield return StartCoroutine(Q.driver.WaitRealTime(4f));
            UnityConsoleBroker.SendCommand("pp", "999999");
            yield return StartCoroutine(Q.driver.WaitRealTime(4f));
            UnityConsoleBroker.SendCommand("np", "999999");
            yield return StartCoroutine(Q.driver.WaitRealTime(4f));
            // A captain below level 4 gets the tutorial skipped; level 4 or higher goes straight
            // to the currency wait.
            int Captain_Level = Account.Instance.character.level;
            if (Captain_Level < 4)
            {
                yield return StartCoroutine(Q.game.commands.SkipTutorial());
            }
            int timeWait = 15;
            while ((GameMaster.Honor == 0 || GameMaster.Dilithium == 0) && timeWait >= 0)
            {
                yield return StartCoroutine(Q.driver.WaitRealTime(1f));
                timeWait--;
            }
            yield return null;
        }

        /// <summary>
        /// Smoke check that the Time Portal opens. After the HUD click, the Honor Hall button on
        /// the store front must be active, visible and interactable.
        /// </summary>
        [Automation("Time Portal"), Automation("SMOKETEST")]
        public IEnumerator TimePortal_CanAccess()
        {
            yield return StartCoroutine(Q.driver.Click(HUDTestObject.button_timePortal, "Click Time Portal HUD icon.", 20f));
            Q.assert.IsActiveVisibleAndInteractable(StoreFrontTestObject.button_honorHall, "Time Portal should open and render store option buttons.", new int[0]);
            yield return null;
        }

        [Automation("Time Portal/Honor Hall"), Automation("SMOKETEST")]
        public IEnumerator TimePortal_HonorHall_Kahless_CanPurchase()
        {
            // The balance is captured before navigating, so the later subtraction covers only this
            // purchase.
            this.current_honor = GameMaster.Honor;
            int expected_honor_cost = 100000;
            yield return StartCoroutine(this.MakeHonorHallPurchase("Kahless", "Kahless the Unforgettable", false, false, 0));
            yield return StartCoroutine(Q.help.VerifyPurchasesOrRewards(new List<string>
			{
				"Kahless"
			}, null));
            // The charge check uses exact equality. With 999999 Honor before and 899999 after, the
            // difference is 100000 and matches expected_honor_cost. An overcharge, an undercharge
            // or no charge fails, with both balances shown in the message.
            Q.assert.IsTrue(this.current_honor - GameMaster.Honor == expected_honor_cost, string.Format("Player was not charged the expected amount of Honor. Honor before purchase [{0}]. Honor after purchase [{1}]. Expected Honor cost [{2}].", this.current_honor, GameMaster.Honor, expected_honor_cost), new int[0]);
            yield return null;
        }

        [Automation("Time Portal/Honor Hall"), Automation("SMOKETEST")]
        public IEnumerator TimePortal_HonorHall_StargazerPicard_CanPurchase()
        {
            this.current_honor = GameMaster.Honor;
            int expected_honor_cost = 3500;
            yield return StartCoroutine(this.MakeHonorHallPurchase("Stargazer", "Stargazer Picard", false, false, 0));
            yield return StartCoroutine(Q.help.VerifyPurchasesOrRewards(new List<string>
			{
				"Stargazer"
			}, null));
            Q.assert.IsTrue(this.current_honor - GameMaster.Honor == expected_honor_cost, string.Format("Player was not charged the expected amount of Honor. Honor before purchase [{0}]. Honor after purchase [{1}]. Expected Honor cost [{2}].", this.current_honor, GameMaster.Honor, expected_honor_cost), new int[0]);
            yield return null;
        }

        [Automation("Time Portal/Honor Hall"), Automation("SMOKETEST")]
        public IEnumerator TimePortal_HonorHall_LegendaryBehold_CanPurchase()
        {
            this.current_honor = GameMaster.Honor;
            int expected_honor_cost = 45000;
            // isBehold is true here, so the helper picks a random crew choice and stores its
            // portrait name. The check below verifies that stored name rather than a fixed crew
            // name.
            yield return StartCoroutine(this.MakeHonorHallPurchase("Legendary Behold", "Legendary Behold", true, false, 0));
            yield return StartCoroutine(Q.help.VerifyPurchasesOrRewards(new List<string>
			{
				this.behold_selection_portrait_name
			}, null));
            Q.assert.IsTrue(this.current_honor - GameMaster.Honor == expected_honor_cost, string.Format("Player was not charged the expected amount of Honor. Honor before purchase [{0}]. Honor after purchase [{1}]. Expected Honor cost [{2}].", this.current_honor, GameMaster.Honor, expected_honor_cost), new int[0]);
            yield return null;
        }

        [Automation("Time Portal/Honor Hall"), Automation("SMOKETEST")]
        public IEnumerator TimePortal_HonorHall_SuperRareBehold_CanPurchase()
        {
            this.current_honor = GameMaster.Honor;
            int expected_honor_cost = 16200;
            yield return StartCoroutine(this.MakeHonorHallPurchase("Super Rare Behold", "Super Rare Behold", true, false, 0));
            yield return StartCoroutine(Q.help.VerifyPurchasesOrRewards(new List<string>
			{
				this.behold_selection_portrait_name
			}, null));
            Q.assert.IsTrue(this.current_honor - GameMaster.Honor == expected_honor_cost, string.Format("Player was not charged the expected amount of Honor. Honor before purchase [{0}]. Honor after purchase [{1}]. Expected Honor cost [{2}].", this.current_honor, GameMaster.Honor, expected_honor_cost), new int[0]);
            yield return null;
        }

        [Automation("Time Portal/Honor Hall"), Automation("SMOKETEST")]
        public IEnumerator TimePortal_HonorHall_UncommonCitation_CanPurchase()
        {
            this.current_honor = GameMaster.Honor;
            int expected_honor_cost = 500;
            // "Uncommon Honorable" is passed as a partial criterion with the exact-match flag
            // false. The item check expects one honorable_citation_item_0.
            yield return StartCoroutine(this.MakeHonorHallPurchase("Uncommon Honorable", "Uncommon Honorable Citation", false, false, 0));
            yield return StartCoroutine(Q.help.VerifyPurchasesOrRewards(null, new List<KeyValuePair<string, int>>
			{
				new KeyValuePair<string, int>("honorable_citation_item_0", 1)
			}));
            Q.assert.IsTrue(current_honor - GameMaster.Honor == expected_honor_cost, string.Format("Player was not charged the expected amount of Honor. Honor before purchase [{0}]. Honor after purchase [{1}]. Expected Honor cost [{2}].", this.current_honor, GameMaster.Honor, expected_honor_cost), new int[0]);
            yield return null;
        }

        [Automation("Time Portal/Honor Hall"), Automation("SMOKETEST")]
        public IEnumerator TimePortal_HonorHall_RareCitation_CanPurchase()
        {
            this.current_honor = GameMaster.Honor;
            int expected_honor_cost = 4500;
            // The Rare and Super Rare citation tests pass true for the exact-match flag. Their
            // full names overlap, since "Rare Honorable Citation" is contained in "Super Rare
            // Honorable Citation".
            yield return StartCoroutine(this.MakeHonorHallPurchase("Rare Honorable Citation", "Rare Honorable Citation", false, true, 0));
            yield return StartCoroutine(Q.help.VerifyPurchasesOrRewards(null, new List<KeyValuePair<string, int>>
			{
				new KeyValuePair<string, int>("honorable_citation_item_1", 1)
			}));
            Q.assert.IsTrue(this.current_honor - GameMaster.Honor == expected_honor_cost, string.Format("Player was not charged the expected amount of Honor. Honor before purchase [{0}]. Honor after purchase [{1}]. Expected Honor cost [{2}].", this.current_honor, GameMaster.Honor, expected_honor_cost), new int[0]);
            yield return null;
        }

        [Automation("Time Portal/Honor Hall"), Automation("SMOKETEST")]
        public IEnumerator TimePortal_HonorHall_SuperRareCitation_CanPurchase()
        {
            this.current_honor = GameMaster.Honor;
            int expected_honor_cost = 18000;
            yield return StartCoroutine(this.MakeHonorHallPurchase("Super Rare Honorable Citation", "Super Rare Honorable Citation", false, true, 0));
            yield return StartCoroutine(Q.help.VerifyPurchasesOrRewards(null, new List<KeyValuePair<string, int>>
			{
				new KeyValuePair<string, int>("honorable_citation_item_2", 1)
			}));
            Q.assert.IsTrue(this.current_honor - GameMaster.Honor == expected_honor_cost, string.Format("Player was not charged the expected amount of Honor. Honor before purchase [{0}]. Honor after purchase [{1}]. Expected Honor cost [{2}].", this.current_honor, GameMaster.Honor, expected_honor_cost), new int[0]);
            yield return null;
        }

        [Automation("Time Portal/Honor Hall"), Automation("SMOKETEST")]
        public IEnumerator TimePortal_HonorHall_LegendaryCitation_CanPurchase()
        {
            this.current_honor = GameMaster.Honor;
            int expected_honor_cost = 50000;
            yield return StartCoroutine(this.MakeHonorHallPurchase("Legendary Honorable", "Legendary Honorable Citation", false, false, 0));
            yield return StartCoroutine(Q.help.VerifyPurchasesOrRewards(null, new List<KeyValuePair<string, int>>
			{
				new KeyValuePair<string, int>("honorable_citation_item_3", 1)
			}));
            Q.assert.IsTrue(this.current_honor - GameMaster.Honor == expected_honor_cost, string.Format("Player was not charged the expected amount of Honor. Honor before purchase [{0}]. Honor after purchase [{1}]. Expected Honor cost [{2}].", this.current_honor, GameMaster.Honor, expected_honor_cost), new int[0]);
            yield return null;
        }

        [Automation("Time Portal/Honor Hall"), Automation("SMOKETEST")]
        public IEnumerator TimePortal_HonorHall_IntermediateReplicatorRation_CanPurchase()
        {
            this.current_honor = GameMaster.Honor;
            int expected_honor_cost = 350;
            // Replicator ration offers are verified as five units of the listed item id for a
            // single purchase.
            yield return StartCoroutine(this.MakeHonorHallPurchase("Intermediate Replicator", "Intermediate Replicator Ration", false, false, 0));
            yield return StartCoroutine(Q.help.VerifyPurchasesOrRewards(null, new List<KeyValuePair<string, int>>
			{
				new KeyValuePair<string, int>("replicator_ration_rare", 5)
			}));
            Q.assert.IsTrue(this.current_honor - GameMaster.Honor == expected_honor_cost, string.Format("Player was not charged the expected amount of Honor. Honor before purchase [{0}]. Honor after purchase [{1}]. Expected Honor cost [{2}].", this.current_honor, GameMaster.Honor, expected_honor_cost), new int[0]);
            yield return null;
        }

        [Automation("Time Portal/Honor Hall"), Automation("SMOKETEST")]
        public IEnumerator TimePortal_HonorHall_AdvancedReplicatorRation_CanPurchase()
        {
            this.current_honor = GameMaster.Honor;
            int expected_honor_cost = 750;
            yield return StartCoroutine(this.MakeHonorHallPurchase("Advanced Replicator", "Advanced Replicator Ration", false, false, 0));
            yield return StartCoroutine(Q.help.VerifyPurchasesOrRewards(null, new List<KeyValuePair<string, int>>
			{
				new KeyValuePair<string, int>("replicator_ration_superrare", 5)
			}));
            Q.assert.IsTrue(this.current_honor - GameMaster.Honor == expected_honor_cost, string.Format("Player was not charged the expected amount of Honor. Honor before purchase [{0}]. Honor after purchase [{1}]. Expected Honor cost [{2}].", this.current_honor, GameMaster.Honor, expected_honor_cost), new int[0]);
            yield return null;
        }

        [Automation("Time Portal/Honor Hall"), Automation("SMOKETEST")]
        public IEnumerator TimePortal_HonorHall_DynamicReplicatorRation_CanPurchase()
        {
            this.current_honor = GameMaster.Honor;
            int expected_honor_cost = 1500;
            yield return StartCoroutine(this.MakeHonorHallPurchase("Dynamic Replicator", "Dynamic Replicator Ration", false, false, 0));
            yield return StartCoroutine(Q.help.VerifyPurchasesOrRewards(null, new List<KeyValuePair<string, int>>
			{
				new KeyValuePair<string, int>("replicator_ration_legendary", 5)
			}));
            Q.assert.IsTrue(this.current_honor - GameMaster.Honor == expected_honor_cost, string.Format("Player was not charged the expected amount of Honor. Honor before purchase [{0}]. Honor after purchase [{1}]. Expected Honor cost [{2}].", this.current_honor, GameMaster.Honor, expected_honor_cost), new int[0]);
            yield return null;
        }

        [Automation("Time Portal/Honor Hall"), Automation("SMOKETEST")]
        public IEnumerator TimePortal_HonorHall_AdvancedTraining_CanPurchase()
        {
            this.current_honor = GameMaster.Honor;
            int expected_honor_cost = 35;
            // The search text and the full name are the same here. The check expects five
            // exp_bundle04 for 35 Honor.
            yield return StartCoroutine(this.MakeHonorHallPurchase("Advanced Tactical", "Advanced Tactical", false, false, 0));
            yield return StartCoroutine(Q.help.VerifyPurchasesOrRewards(null, new List<KeyValuePair<string, int>>
			{
				new KeyValuePair<string, int>("exp_bundle04", 5)
			}));
            Q.assert.IsTrue(this.current_honor - GameMaster.Honor == expected_honor_cost, string.Format("Player was not charged the expected amount of Honor. Honor before purchase [{0}]. Honor after purchase [{1}]. Expected Honor cost [{2}].", this.current_honor, GameMaster.Honor, expected_honor_cost), new int[0]);
            yield return null;
        }

        [Automation("Time Portal/Honor Hall"), Automation("SMOKETEST")]
        public IEnumerator TimePortal_HonorHall_DynamicTraining_5x_CanPurchase()
        {
            this.current_honor = GameMaster.Honor;
            int expected_honor_cost = 150;
            // The 5x and 50x Dynamic Officer tests search by the same name and differ in the last
            // argument, 150 versus 1500, which equals each test's expected Honor cost. The other
            // Honor Hall tests pass 0 there. This test expects 5 units of exp_bundle05; the 1500
            // test expects 50.
            yield return StartCoroutine(this.MakeHonorHallPurchase("Dynamic Officer", "Dynamic Officer Training", false, false, 150));
            yield return StartCoroutine(Q.help.VerifyPurchasesOrRewards(null, new List<KeyValuePair<string, int>>
			{
				new KeyValuePair<string, int>("exp_bundle05", 5)
			}));
            Q.assert.IsTrue(this.current_honor - GameMaster.Honor == expected_honor_cost, string.Format("Player was not charged the expected amount of Honor. Honor before purchase [{0}]. Honor after purchase [{1}]. Expected Honor cost [{2}].", this.current_honor, GameMaster.Honor, expected_honor_cost), new int[0]);
            yield return null;
        }

        [Automation("Time Portal/Honor Hall"), Automation("SMOKETEST")]
        public IEnumerator TimePortal_HonorHall_DynamicTraining_50x_CanPurchase()
        {
            this.current_honor = GameMaster.Honor;
            int expected_honor_cost = 1500;
            // Same name and flags as the 5x test. The 1500 argument is the only input difference
            // in the purchase call.
            yield return StartCoroutine(this.MakeHonorHallPurchase("Dynamic Officer", "Dynamic Officer Training", false, false, 1500));
            yield return StartCoroutine(Q.help.VerifyPurchasesOrRewards(null, new List<KeyValuePair<string, int>>
			{
				new KeyValuePair<string, int>("exp_bundle05", 50)
			}));
            Q.assert.IsTrue(this.current_honor - GameMaster.Honor == expected_honor_cost, string.Format("Player was not charged the expected amount of Honor. Honor before purchase [{0}]. Honor after purchase [{1}]. Expected Honor cost [{2}].", this.current_honor, GameMaster.Honor, expected_honor_cost), new int[0]);
            yield return null;
        }

        [Automation("Time Portal/Crew Store"), Automation("SMOKETEST")]
        public IEnumerator TimePortal_StandardCrew_Single_CanPurchase()
        {
            // Crew pack tests pass StoreType.Crew, so MakePackPurchase clicks buttons on the store
            // front and answers crew choice prompts on the results panel.
            yield return StartCoroutine(this.MakePackPurchase("1xStandard", StoreType.Crew));
            yield return null;
        }

        [Automation("Time Portal/Crew Store"), Automation("SMOKETEST")]
        public IEnumerator TimePortal_StandardCrew_Ten_CanPurchase()
        {
            yield return StartCoroutine(this.MakePackPurchase("10xStandard", StoreType.Crew));
            yield return null;
        }

        [Automation("Time Portal/Crew Store"), Automation("SMOKETEST")]
        public IEnumerator TimePortal_PremiumCrew_Single_CanPurchase()
        {
            yield return StartCoroutine(this.MakePackPurchase("1xPremium", StoreType.Crew));
            yield return null;
        }

        [Automation("Time Portal/Crew Store"), Automation("SMOKETEST")]
        public IEnumerator TimePortal_PremiumCrew_Ten_CanPurchase()
        {
            yield return StartCoroutine(this.MakePackPurchase("10xPremium", StoreType.Crew));
            yield return null;
        }

        [Automation("Time Portal/Crew Store"), Automation("SMOKETEST")]
        public IEnumerator TimePortal_Dabo_Spin_All_CanPurchase()
        {
            // The Dabo flow is scripted inline: open the portal, wait for the Dabo button, spin
            // until the spin button is no longer usable, then verify every reward listed on the
            // wheel panel.
            yield return StartCoroutine(Q.driver.Click(HUDTestObject.button_timePortal, "Click Time Portal HUD icon.", 20f));
            // Polls once per second while the Dabo button is missing or not interactable. wait
            // runs from 0 through 20, so there are at most 21 polls, and the click below runs
            // whether or not the button came up.
            int waitMax = 20;
            int wait = 0;
            while ((StoreFrontTestObject.button_open_dabo == null || !Q.driver.IsActiveVisibleAndInteractable(StoreFrontTestObject.button_open_dabo, false)) && wait <= waitMax)
            {
                yield return StartCoroutine(Q.driver.WaitRealTime(1f));
                wait++;
            }
            yield return StartCoroutine(Q.driver.Click(StoreFrontTestObject.button_open_dabo, "Open Dabo Wheel panel.", 20f));
            // Each pass spins and then clicks the expedite button to shorten the animation. The
            // loop ends only when the spin button stops being active, visible and interactable, so
            // the number of spins depends on the panel.
            while (Q.driver.IsActiveVisibleAndInteractable(DaboWheelPanelTestObject.button_spin, false))
            {
                yield return StartCoroutine(Q.driver.Click(DaboWheelPanelTestObject.button_spin, "Select Dabo \"Spin\" button.", 20f));
                yield return StartCoroutine(Q.driver.Click(DaboWheelPanelTestObject.button_spinExpedite, "Select \"speed up animation\" button.", 20f));
            }
            // The reward list is read while the wheel panel is still open, before the close click.
            List<KeyValuePair<string, bool>> rewards = DaboWheelPanelTestObject.keyvals_allRewards;
            yield return StartCoroutine(Q.driver.Click(DaboWheelPanelTestObject.button_close, "Close Dabo Wheel panel.", 20f));
            List<string> crew = new List<string>();
            List<KeyValuePair<string, int>> items = new List<KeyValuePair<string, int>>();
            // Splits rewards by their flag: a true value marks a crew name, and a false one
            // becomes an item counted once. For [("A", true), ("B", false), ("B", false)], crew
            // becomes ["A"] and items becomes [("B",1), ("B",1)], so a repeated item appears as
            // separate one-count entries.
            for (int x = 0; x < rewards.Count; x++)
            {
                if (rewards[x].Value)
                {
                    crew.Add(rewards[x].Key);
                }
                else
                {
                    items.Add(new KeyValuePair<string, int>(rewards[x].Key, 1));
                }
            }
            yield return StartCoroutine(Q.help.VerifyPurchasesOrRewards(crew, items));
            yield break;
        }

        [Automation("Time Portal/Boosts Store"), Automation("SMOKETEST")]
        public IEnumerator TimePortal_SupplyKit_CanPurchase()
        {
            // Checks the Supply Kit's effect in play rather than through a reward list. After
            // buying, a chroniton pack timer must show on the HUD, and a mission opened afterwards
            // must display a chroniton cost of "3".
            yield return StartCoroutine(Q.driver.Click(HUDTestObject.button_timePortal, "Select Time Portal HUD icon.", 20f));
            yield return StartCoroutine(Q.game.WaitForPanel(typeof(StoreFront), 30f));
            // Both waits below poll once per second, up to 16 times (timer 0 through 15), and fall
            // through without failing. timer is reset between them, while maxTimer is shared.
            int maxTimer = 15; int timer = 0;
            while ((StoreFrontTestObject.button_open_dabo == null || !Q.driver.IsActiveVisibleAndInteractable(StoreFrontTestObject.button_open_dabo, false)) && timer <= maxTimer)
            {
                yield return StartCoroutine(Q.driver.WaitRealTime(1f));
                timer++;
            }
            yield return StartCoroutine(Q.driver.Click(StoreFrontTestObject.button_boostsAndKitsStore, "Select Boosts And Kits store button.", 20f));
            yield return StartCoroutine(Q.game.WaitForPanel(typeof(ConsumableStorePanel), 30f));
            timer = 0;
            while (!Q.driver.IsActiveVisibleAndInteractable(ConsumableStoreTestObject.button_buy_supplyKit, false) && timer <= maxTimer)
            {
                yield return StartCoroutine(Q.driver.WaitRealTime(1f));
                timer++;
            }
            yield return StartCoroutine(Q.driver.Click(ConsumableStoreTestObject.button_buy_supplyKit, "Select the Supply Kit button.", 20f));
            // Waits up to 20 seconds for the timer icon; this is the first check that the purchase
            // took effect.
            yield return StartCoroutine(Q.driver.WaitForCondition(HUDTestObject.button_chronitonPack, Condition.IsActiveVisibleAndInteractable, string.Empty, "Chroniton pack timer icon should appear on HUD.", 20f, false));
            yield return StartCoroutine(Q.driver.Click(ConsumableStoreTestObject.button_close, "Select the Supply Kit button.", 20f));
            yield return StartCoroutine(Q.driver.Click(HUDTestObject.button_sectorMap, "Select the Galaxy Map button.", 20f));
            // A fixed 2.5 second pause comes before the dispute list is read. First() throws
            // InvalidOperationException if that list is empty, and the same holds for the quest
            // buttons below.
            yield return StartCoroutine(Q.driver.WaitRealTime(2.5f));
            yield return StartCoroutine(Q.driver.Click(SectorMapTestObject.button_disputes.First(), "Select \"Episode 1\" dispute icon.", 20f));
            yield return StartCoroutine(Q.game.WaitForPanel(typeof(MissionResponsePanel), 30f));
            yield return StartCoroutine(Q.driver.Click(MissionResponsePanelTestObject.button_confirm, "Start mission.", 20f));
            yield return StartCoroutine(Q.game.WaitForPanel(typeof(DisputePanel), 30f));
            yield return StartCoroutine(Q.driver.Click(DisputePanelTestObject.buttons_quest.First(), "Select first mission.", 20f));
            yield return StartCoroutine(Q.game.WaitForPanel(typeof(QuestPopup), 30f));
            yield return StartCoroutine(Q.driver.Click(QuestPopupTestObject.button_travel, "Select Travel button.", 20f));
            // Tolerant wait of up to 15 seconds for the confirm button after Travel. It does not
            // fail by itself; the click that follows reports a missing button.
            yield return StartCoroutine(Q.driver.TryWaitForCondition(MissionResponsePanelTestObject.button_confirm, Condition.IsActiveVisibleAndInteractable, 15f, false));
            yield return StartCoroutine(Q.driver.Click(MissionResponsePanelTestObject.button_confirm, "Select \"accept mission\" button.", 20f));
            yield return StartCoroutine(Q.driver.WaitRealTime(2.5f));
            yield return StartCoroutine(Q.game.WaitForPanel(typeof(ConflictCrewSelectPanel), 30f));
            // The cost is compared as the displayed string, so "3" passes but " 3" or "3.0" would
            // not.
            Q.assert.IsTrue(ConflictCrewSelectPanelTestObject.string_chronitonCost == "3", string.Format("Expected mission to cost 3 Chronitons, but it displays a cost of {0}", ConflictCrewSelectPanelTestObject.string_chronitonCost), new int[0]);
            yield return StartCoroutine(Q.driver.Click(ConflictCrewSelectPanelTestObject.button_close, "Select \"accept mission\" button.", 20f));
            yield break;
        }

        [Automation("Time Portal/Boosts Store"), Automation("SMOKETEST")]
        public IEnumerator TimePortal_BasicBoost_Single_CanPurchase()
        {
            yield return StartCoroutine(this.MakePackPurchase("1xBasic", StoreType.BoostsAndKits));
            yield break;
        }

        [Automation("Time Portal/Boosts Store"), Automation("SMOKETEST")]
        public IEnumerator TimePortal_BasicBoost_Ten_CanPurchase()
        {
            yield return StartCoroutine(this.MakePackPurchase("10xBasic", StoreType.BoostsAndKits));
            yield return null;
        }

        [Automation("Time Portal/Boosts Store"), Automation("SMOKETEST")]
        public IEnumerator TimePortal_StandardBoost_Single_CanPurchase()
        {
            yield return StartCoroutine(this.MakePackPurchase("1xStandard", StoreType.BoostsAndKits));
            yield break;
        }

        [Automation("Time Portal/Boosts Store"), Automation("SMOKETEST")]
        public IEnumerator TimePortal_StandardBoost_Ten_CanPurchase()
        {
            yield return StartCoroutine(this.MakePackPurchase("10xStandard", StoreType.BoostsAndKits));
            yield return null;
        }

        [Automation("Time Portal/Boosts Store"), Automation("SMOKETEST")]
        public IEnumerator TimePortal_PremiumBoost_Single_CanPurchase()
        {
            yield return StartCoroutine(this.MakePackPurchase("1xPremium", StoreType.BoostsAndKits));
            yield break;
        }

        [Automation("Time Portal/Boosts Store"), Automation("SMOKETEST")]
        public IEnumerator TimePortal_PremiumBoost_Ten_CanPurchase()
        {
            yield return StartCoroutine(this.MakePackPurchase("10xPremium", StoreType.BoostsAndKits));
            yield return null;
        }

        /// <summary>
        /// Shared pack purchase flow for the crew and boost stores. It opens the portal and waits
        /// for the store front; for BoostsAndKits it also opens the consumable store and waits for
        /// its Supply Kit button. It then clicks the button for pack, clears the results panel,
        /// closes the store and verifies the rewards the panel listed. pack must match one of the
        /// six case strings; any other value clicks nothing, and the results panel wait then runs
        /// its full 30 seconds.
        /// </summary>
        private IEnumerator MakePackPurchase(string pack, StoreType storeType)
        {
            yield return StartCoroutine(Q.driver.Click(HUDTestObject.button_timePortal, "Select Time Portal HUD icon.", 20f));
            yield return StartCoroutine(Q.game.WaitForPanel(typeof(StoreFront), 30f));
            int maxTimer = 15; int timer = 0;
            // The Dabo button serves as the store-front readiness signal. There are up to 16
            // one-second polls, after which the flow continues even if the button never showed.
            while ((StoreFrontTestObject.button_open_dabo == null || !Q.driver.IsActiveVisibleAndInteractable(StoreFrontTestObject.button_open_dabo, false)) && timer <= maxTimer)
            {
                yield return StartCoroutine(Q.driver.WaitRealTime(1f));
                timer++;
            }
            if (storeType == StoreType.BoostsAndKits)
            {
                yield return StartCoroutine(Q.driver.Click(StoreFrontTestObject.button_boostsAndKitsStore, "Select Boosts And Kits store button.", 20f));
                yield return StartCoroutine(Q.game.WaitForPanel(typeof(ConsumableStorePanel), 30f));
                timer = 0;
                while ((ConsumableStoreTestObject.button_buy_supplyKit == null || !Q.driver.IsActiveVisibleAndInteractable(ConsumableStoreTestObject.button_buy_supplyKit, false)) && timer <= maxTimer)
                {
                    yield return StartCoroutine(Q.driver.WaitRealTime(1f));
                    timer++;
                }
            }
            // Fixed 2 second pause after the readiness polls, before any buy button is clicked.
            yield return StartCoroutine(Q.driver.WaitRealTime(2f));
            // The Premium and Standard cases pick the store-front crew button or the
            // consumable-store boost button by storeType. The Basic cases click boost buttons with
            // no storeType check, so they rely on BoostsAndKits having opened the consumable
            // store.
            switch (pack)
            {
                case "1xPremium":
                    if (storeType == StoreType.Crew)
                    {
                        yield return StartCoroutine(Q.driver.Click(StoreFrontTestObject.button_buy_crew_premium_single, "Select the 1x Premium button.", 20f));
                    }
                    else if (storeType == StoreType.BoostsAndKits)
                    {
                        yield return StartCoroutine(Q.driver.Click(ConsumableStoreTestObject.button_buy_boosts_premium_single, "Select the 1x Premium button.", 20f));
                    }
                    break;
                case "10xPremium":
                    if (storeType == StoreType.Crew)
                    {
                        yield return StartCoroutine(Q.driver.Click(StoreFrontTestObject.button_buy_crew_premium_ten, "Select the 10x Premium button.", 20f));
                    }
                    else if (storeType == StoreType.BoostsAndKits)
                    {
                        yield return StartCoroutine(Q.driver.Click(ConsumableStoreTestObject.button_buy_boosts_premium_ten, "Select the 10x Premium button.", 20f));
                    }
                    break;
                case "1xStandard":
                    if (storeType == StoreType.Crew)
                    {
                        yield return StartCoroutine(Q.driver.Click(StoreFrontTestObject.button_buy_crew_standard_single, "Select the 1x Standard button.", 20f));
                    }
                    else if (storeType == StoreType.BoostsAndKits)
                    {
                        yield return StartCoroutine(Q.driver.Click(ConsumableStoreTestObject.button_buy_boosts_standard_single, "Selectthe 1x Standard button.", 20f));
                    }
                    break;
                case "10xStandard":
                    if (storeType == StoreType.Crew)
                    {
                        yield return StartCoroutine(Q.driver.Click(StoreFrontTestObject.button_buy_crew_standard_ten, "Select the 10x Standard button.", 20f));
                    }
                    else if (storeType == StoreType.BoostsAndKits)
                    {
                        yield return StartCoroutine(Q.driver.Click(ConsumableStoreTestObject.button_buy_boosts_standard_ten, "Select the 10x Standard button.", 20f));
                    }
                    break;
                case "1xBasic":
                    yield return StartCoroutine(Q.driver.Click(ConsumableStoreTestObject.button_buy_boosts_basic_single, "Select the 1x Basic button.", 20f));
                    break;
                case "10xBasic":
                    yield return StartCoroutine(Q.driver.Click(ConsumableStoreTestObject.button_buy_boosts_basic_ten, "Select the 10x Basic button.", 20f));
                    break;
            }
            yield return StartCoroutine(Q.game.WaitForPanel(typeof(PurchaseResultsPanel), 30f));
            // TryClick with a 1 second limit skips the reveal animation if its button shows, and
            // carries on if it does not.
            yield return StartCoroutine(Q.driver.TryClick(PurchaseResultsPanelTestObject.button_fastForward, 1f));
            yield return StartCoroutine(Q.driver.WaitRealTime(2.5f));
            // Crew packs can stop on a choice prompt. Until the results button container is
            // active, each pass clicks the option at Q.help.RandomIndex(2) when choice buttons
            // exist, or waits one frame otherwise.
            if (storeType == StoreType.Crew)
            {
                while (!Q.driver.IsActiveVisibleAndInteractable(PurchaseResultsPanelTestObject.obj_buttonContainer, false))
                {
                    if (PurchaseResultsPanelTestObject.buttons_crewSelect.Any())
                    {
                        yield return StartCoroutine(Q.driver.Click(PurchaseResultsPanelTestObject.SelectCrewOption(Q.help.RandomIndex(2)), "Select Behold choice.", 20f));
                        yield return StartCoroutine(Q.driver.WaitRealTime(1f));
                    }
                    else
                    {
                        yield return null;
                    }
                }
            }
            yield return StartCoroutine(Q.driver.WaitForCondition(PurchaseResultsPanelTestObject.button_continue, Condition.IsActiveVisibleAndInteractable, string.Empty, "Rewards display cinematic ends and Continue Button allows user to exit Reward Panel.", 20f, false));
            // Rewards are captured while the results panel is up, before Continue is clicked. Each
            // pair holds a name and a flag that is true for crew.
            List<KeyValuePair<string, bool>> rewards = PurchaseResultsPanelTestObject.keyvals_rewards;
            yield return StartCoroutine(Q.driver.Click(PurchaseResultsPanelTestObject.button_continue, "Select the button to accept reward(s).", 20f));
            yield return StartCoroutine(Q.driver.WaitRealTime(1f));
            // Boost purchases close the consumable store and crew purchases close the store front,
            // matching the screen each flow opened.
            if (storeType == StoreType.BoostsAndKits)
            {
                yield return StartCoroutine(Q.driver.Click(ConsumableStoreTestObject.button_close, "Close Time Portal.", 20f));
            }
            else
            {
                yield return StartCoroutine(Q.driver.Click(StoreFrontTestObject.button_close, "Close Time Portal.", 20f));
            }
            List<string> crew = new List<string>();
            List<KeyValuePair<string, int>> items = new List<KeyValuePair<string, int>>();
            // Same split as the Dabo test: true flags go to the crew list, and false ones become
            // items counted as 1, so ten identical boosts appear as ten one-count entries.
            for (int x = 0; x < rewards.Count; x++)
            {
                if (rewards[x].Value)
                {
                    crew.Add(rewards[x].Key);
                }
                else
                {
                    items.Add(new KeyValuePair<string, int>(rewards[x].Key, 1));
                }
            }
            yield return StartCoroutine(Q.help.VerifyPurchasesOrRewards(crew, items));
            yield break;
        }

        /// <summary>
        /// Buys one Honor Hall offer. purchaseCriteria and the two trailing arguments go to
        /// GetPurchaseButtonForHonorItem to find the buy button, while fullName appears only in the
        /// click's failure message. For a behold it waits 8 seconds, picks a random crew choice,
        /// stores that choice's names in the fields and clicks it. It then skips the animation if
        /// possible, accepts the reward and tries to close the Honor Hall, leaving the charge and
        /// reward checks to the caller.
        /// </summary>
        private IEnumerator MakeHonorHallPurchase(string purchaseCriteria, string fullName = "", bool isBehold = false, bool providedNameMustBeExactMatch = false, int honorCostIfItemOffersDifferentNumberOfIdenticalItems = 0)
        {
            yield return StartCoroutine(Q.driver.Click(HUDTestObject.button_timePortal, "Click Time Portal HUD icon.", 20f));
            yield return StartCoroutine(Q.driver.WaitRealTime(2.5f));
            yield return StartCoroutine(Q.game.WaitForPanel(typeof(StoreFront), 30f));
            yield return StartCoroutine(Q.driver.Click(StoreFrontTestObject.button_honorHall, "Could not find the Honor Hall button.", 20f));
            yield return StartCoroutine(Q.game.WaitForPanel(typeof(HonorStorePanel), 30f));
            // Waits up to 20 seconds for an object named "honor_primary_1x1(Clone)", the name
            // Unity gives an instantiated copy, so the purchase options exist before the button
            // lookup runs.
            yield return StartCoroutine(Q.driver.WaitForCondition(Condition.Exists, By.Name, "honor_primary_1x1(Clone)", "Could not find the Honor Hall purchase options.", 20f, false));
            yield return StartCoroutine(Q.driver.Click(HonorStorePanelTestObject.GetPurchaseButtonForHonorItem(purchaseCriteria, providedNameMustBeExactMatch, honorCostIfItemOffersDifferentNumberOfIdenticalItems), string.Format("Could not find the button to purchase \"{0}\".", fullName), 20f));
            yield return StartCoroutine(Q.driver.WaitRealTime(1f));
            yield return StartCoroutine(Q.game.WaitForPanel(typeof(PurchaseResultsPanel), 30f));
            if (isBehold)
            {
                // An 8 second pause comes before the crew choice buttons are read from the results
                // panel.
                yield return StartCoroutine(Q.driver.WaitRealTime(8f));
                // Random<GameObject> picks one choice. Its display name is then used to click it,
                // and its portrait name is kept for the caller's reward check.
                GameObject selection = PurchaseResultsPanelTestObject.buttons_crewSelect.Random<GameObject>();
                this.behold_selection_friendly_name = PurchaseResultsPanelTestObject.GetCrewName(selection);
                this.behold_selection_portrait_name = CrewDetailsPanelTestObject.GetPortraitNameFromCrew(selection, "CrewPortrait");
                yield return StartCoroutine(Q.driver.Click(PurchaseResultsPanelTestObject.SelectCrewOption(this.behold_selection_friendly_name), "Could not select crew from behold.", 20f));
                // Fails the test if either name is null or empty, because the behold tests verify
                // by the portrait name.
                Q.assert.IsTrue(!string.IsNullOrEmpty(this.behold_selection_friendly_name) && !string.IsNullOrEmpty(this.behold_selection_portrait_name), "Could not grab name of behold choice selection.", new int[0]);
            }
            yield return StartCoroutine(Q.driver.TryClick(PurchaseResultsPanelTestObject.button_fastForward, 1f));
            yield return StartCoroutine(Q.driver.WaitRealTime(1f));
            yield return StartCoroutine(Q.driver.Click(PurchaseResultsPanelTestObject.button_continue, "Could not find the button to accept reward.", 20f));
            yield return StartCoroutine(Q.driver.WaitRealTime(1f));
            // TryClick is used so that an Honor Hall which is already closed does not fail the
            // purchase here.
            yield return StartCoroutine(Q.driver.TryClick(HonorStorePanelTestObject.button_close, 1f));
            yield break;
        }

        /// <summary>
        /// Runs after each test. When the results panel still exists and offers crew choices, it
        /// tries to pick one within 0.1 seconds and then waits a second. This keeps a choice prompt
        /// left open by a failing test from staying on screen for the next one.
        /// </summary>
        [TearDown]
        public IEnumerator TearDown()
        {
            if (PurchaseResultsPanelTestObject.primary != null && PurchaseResultsPanelTestObject.buttons_crewSelect.Any())
            {
                yield return StartCoroutine(Q.driver.TryClick(PurchaseResultsPanelTestObject.SelectCrewOption(Q.help.RandomIndex(2)), 0.1f));
                yield return StartCoroutine(Q.driver.WaitRealTime(1f));
            }
            yield return null;
        }
    }
}
