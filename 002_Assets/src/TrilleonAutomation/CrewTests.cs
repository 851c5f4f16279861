/*
 * Drives the game's crew screen through UI automation to level one crew member through rank bands,
 * checking that every equipment item the crew is offered grants only skills that crew already
 * shows. Crewtest_Details runs first: it fetches the crew symbol from a configured server, gives
 * that crew to the player, and records the crew's lowercase skill abbreviations in
 * crewSkillString. The later level tests only read that string, so they depend on running after it
 * on the same component. Each level test calls Start_Character to train the crew until its two
 * level labels match, then Crewtest_EquipmentReview for slots 1 to 4, then Rank_Up (all but the
 * last band). Every step is a coroutine chained through StartCoroutine, with fixed real-time waits
 * so the UI can settle before the next lookup.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PELSARA;
using TMPro;
using UnityEngine.UI;

namespace TrilleonAutomation
{
    /// <summary>
    /// The numbered DependencyTest attributes on the test methods fix their order (1 to 11). The
    /// fields below carry data from the first test to the rest, so the tests only make sense when
    /// run in that order on one instance.
    /// </summary>
    [AutomationClass, TestRunnerFlag(TestFlag.DisregardTearDownGlobal)]
    public class CrewTests : MonoBehaviour
    {
        /// <summary>
        /// Holds the server's response with newline characters removed. It is passed as-is to the
        /// give console command.
        /// </summary>
        public string crewSymbol;
        /// <summary>
        /// Set by Crewtest_EquipmentReview to the screenshot name for the slot being reviewed, such
        /// as "3_equipB" for slot 2.
        /// </summary>
        public string testPrefix;
        /// <summary>
        /// Lowercase skill abbreviations joined with no separator, for example "cmd" then "dip"
        /// gives "cmddip". Equipment checks use a substring Contains on it. It starts null, which
        /// C# concatenation treats as empty, and this class only ever appends to it.
        /// </summary>
        public string crewSkillString;


        // Runs before every test
        [SetUp]
        public IEnumerator SetUp()
        {
            // Short settle time before the tutorial skip, which runs before every test so each one
            // starts on the main HUD.
            yield return StartCoroutine(Q.driver.WaitRealTime(1f));
            yield return StartCoroutine(Q.game.commands.SkipTutorial());
        }

        #region Test Cases

        /// <summary>
        /// Records what the later tests need. It fetches and gives the crew, opens its card, reads
        /// how many skills it shows, and appends each abbreviation to crewSkillString. It then
        /// screenshots the portrait and info views before closing them.
        /// </summary>
        [DependencyTest(1), Automation("Crewtest")]
        public IEnumerator Crewtest_Details()
        {
            GameObject parentObject = null;
            GameObject middleLevelObject = null;

            // GET CREW TO TEST FROM AUTOMATION SERVER

            UnityConsoleBroker.SendCommand("give", "mega_production_training 2");
            UnityConsoleBroker.SendCommand("np", "1000");
            UnityConsoleBroker.SendCommand("igod", string.Empty);

            // Blocks until GetCrewSymbolFromURL has stored the server text in crewSymbol, or
            // failed the test on an empty response.
            yield return StartCoroutine(GetCrewSymbolFromURL());

            // Strips only "\n", so a response like "crew_a\n" becomes "crew_a" before it is used
            // as a give argument. Other whitespace is kept.
            crewSymbol = crewSymbol.Replace("\n", string.Empty);
            Debug.Log("Crew Symbol is: " + crewSymbol + ".");

            // Adds the fetched crew so FindCrewTestCard can locate its card in the crew list.
            UnityConsoleBroker.SendCommand("give", crewSymbol);

            // The Crew button is looked up inside hud_hideable rather than across the whole scene.
            parentObject = Q.driver.Find(By.Name, "hud_hideable");

            yield return StartCoroutine(Q.driver.Click(Q.driver.FindIn(parentObject, By.Name, "btn_crew"), "Open Crew UI"));

            // Wait for crew list page to load
            yield return StartCoroutine(Q.driver.WaitRealTime(2f));
            yield return StartCoroutine(Q.driver.WaitRealTime(3f));
            // FindCrewTestCard supplies the card object to tap. After this the crew_details
            // hierarchy is expected to be on screen.
            yield return StartCoroutine(Q.driver.Click(Q.help.FindCrewTestCard(), "Tap on Crew to Test in Crew UI"));
            yield return StartCoroutine(Q.driver.WaitRealTime(2f));
            // The numeric prefixes keep this test's screenshots in step order.
            yield return StartCoroutine(Q.driver.TakeTestScreenshot("1_CrewUI"));
            yield return StartCoroutine(Q.driver.WaitRealTime(2f));

            // The skill rows are children of left_side_stats. Only active ones are counted, so
            // hidden row templates do not raise the count.
            parentObject = Q.driver.Find(By.Name, "left_side_stats");
            int skillCount = Q.help.ReturnActiveChildCount(parentObject);
            Debug.Log("SkillCount: " + skillCount);

            // The count picks how many rows are read, from 1 to 3. For two skills, row
            // "skill_display_full" and then "skill_display_full (1)" are read, each lowercased and
            // appended.
            switch (skillCount)
            {
                case 1:
                    // The first row is found by its plain name, and its skill_abbreviation child
                    // holds the text to record.
                    middleLevelObject = Q.help.ReturnChildByName("skill_display_full", parentObject);
                    middleLevelObject = Q.help.ReturnChildByName("skill_abbreviation", middleLevelObject);
                    crewSkillString = crewSkillString + middleLevelObject.GetComponent<TextMeshProUGUI>().text.ToString().ToLower();
                    break;
                case 2:
                    middleLevelObject = Q.help.ReturnChildByName("skill_display_full", parentObject);
                    middleLevelObject = Q.help.ReturnChildByName("skill_abbreviation", middleLevelObject);
                    crewSkillString = crewSkillString + middleLevelObject.GetComponent<TextMeshProUGUI>().text.ToString().ToLower();

                    parentObject = Q.driver.Find(By.Name, "left_side_stats");
                    // Extra rows carry Unity's duplicate-name suffix, so they are found by full
                    // hierarchy path instead of a child lookup.
                    middleLevelObject = GameObject.Find("left_side_stats/skill_display_full (1)");
                    middleLevelObject = Q.help.ReturnChildByName("skill_abbreviation", middleLevelObject);
                    crewSkillString = crewSkillString + middleLevelObject.GetComponent<TextMeshProUGUI>().text.ToString().ToLower();

                    break;
                case 3:
                    middleLevelObject = Q.help.ReturnChildByName("skill_display_full", parentObject);
                    middleLevelObject = Q.help.ReturnChildByName("skill_abbreviation", middleLevelObject);
                    crewSkillString = crewSkillString + middleLevelObject.GetComponent<TextMeshProUGUI>().text.ToString().ToLower();

                    parentObject = Q.driver.Find(By.Name, "left_side_stats");
                    middleLevelObject = GameObject.Find("left_side_stats/skill_display_full (1)");
                    middleLevelObject = Q.help.ReturnChildByName("skill_abbreviation", middleLevelObject);
                    crewSkillString = crewSkillString + middleLevelObject.GetComponent<TextMeshProUGUI>().text.ToString().ToLower();

                    parentObject = Q.driver.Find(By.Name, "left_side_stats");
                    middleLevelObject = GameObject.Find("left_side_stats/skill_display_full (2)");
                    middleLevelObject = Q.help.ReturnChildByName("skill_abbreviation", middleLevelObject);
                    crewSkillString = crewSkillString + middleLevelObject.GetComponent<TextMeshProUGUI>().text.ToString().ToLower();
                    break;
                // Any other count, including 0, logs and leaves crewSkillString unchanged, so
                // later equipment checks compare against whatever it already held.
                default:
                    Debug.Log("Test read a bad number of skills on crew");
                    break;
            }

            // The portrait, back and info controls all live under crew_details and its
            // selected_crew_panel.
            parentObject = Q.driver.Find(By.Name, "crew_details");
            middleLevelObject = Q.driver.FindIn(parentObject, By.Name, "selected_crew_panel");

            // Opening the portrait lets it be captured in the screenshot below. back_btn is then
            // looked up under crew_details to return to the card.
            yield return StartCoroutine(Q.driver.Click(Q.driver.FindIn(middleLevelObject, By.Name, "crew_portrait"), "Click object with name crew_portrait"));
            yield return StartCoroutine(Q.driver.WaitRealTime(2f));
            yield return StartCoroutine(Q.driver.TakeTestScreenshot("2_Portrait"));

            yield return StartCoroutine(Q.driver.Click(Q.driver.FindIn(parentObject, By.Name, "back_btn"), "Click object with name back_btn"));
            yield return StartCoroutine(Q.driver.WaitRealTime(2f));

            // The panel is found again after returning from the portrait view before its info
            // button is used.
            middleLevelObject = Q.driver.FindIn(parentObject, By.Name, "selected_crew_panel");

            yield return StartCoroutine(Q.driver.Click(Q.driver.FindIn(middleLevelObject, By.Name, "info_button"), "Click object with name info_button"));
            yield return StartCoroutine(Q.driver.WaitRealTime(2f));
            yield return StartCoroutine(Q.driver.TakeTestScreenshot("3_Info1"));
            yield return StartCoroutine(Q.driver.WaitRealTime(2f));

            // Both objects are found again after the info popup opens, before details_btn_close is
            // clicked.
            parentObject = Q.driver.Find(By.Name, "crew_details");
            middleLevelObject = Q.driver.FindIn(parentObject, By.Name, "selected_crew_panel");

            yield return StartCoroutine(Q.driver.Click(Q.driver.FindIn(middleLevelObject, By.Name, "details_btn_close"), "Click object with name details_btn_close"));
            yield return StartCoroutine(Q.driver.WaitRealTime(2f));

            if (crewSkillString.Contains("command"))
            {
                //If the crew has cmd skill, add the cmd abbreviation to the valid skills
                //This prevents failures from evaluating crew with cmd skill
                crewSkillString = crewSkillString + "cmd";
            }

            // Ends the test one frame later. All of its state is now in the fields.
            yield return null;
        }

        //Run ranks 1-10 - rank up
        [DependencyTest(2), Automation("Crewtest")]
        public IEnumerator Crewtest_Level_10()
        {
            //Put crew at Rank 10 - put all equipment in and review
            yield return StartCoroutine(Start_Character());
            // Start_Character has trained the crew until its two level labels matched. This
            // screenshot records that starting state for the band.
            yield return StartCoroutine(Q.driver.TakeTestScreenshot("1_StartRank10"));
            yield return StartCoroutine(Q.driver.WaitRealTime(2f));

            // The slots are reviewed in order 1 to 4, which produces screenshots 2 to 5 between
            // the start (1) and end (6) captures.
            yield return StartCoroutine(Crewtest_EquipmentReview(1));
            yield return StartCoroutine(Crewtest_EquipmentReview(2));
            yield return StartCoroutine(Crewtest_EquipmentReview(3));
            yield return StartCoroutine(Crewtest_EquipmentReview(4));

            yield return StartCoroutine(Q.driver.TakeTestScreenshot("6_EndRank10"));
            yield return StartCoroutine(Q.driver.WaitRealTime(2f));

            // Presses the rank-up button so the next band's test starts from the raised cap.
            yield return StartCoroutine(Rank_Up());
        }

        //Run rank 10-20 - Rank up
        [DependencyTest(3), Automation("Crewtest")]
        public IEnumerator Crewtest_Level_20()
        {
            // Adds more of the item that Start_Character clicks repeatedly. Band 10 sends no give
            // here and uses the two given in Crewtest_Details; later bands send 2, 10, 20 and
            // finally 40.
            UnityConsoleBroker.SendCommand("give", "mega_production_training 2");

            yield return StartCoroutine(Start_Character());
            yield return StartCoroutine(Q.driver.TakeTestScreenshot("1_StartRank20"));
            yield return StartCoroutine(Q.driver.WaitRealTime(2f));

            yield return StartCoroutine(Crewtest_EquipmentReview(1));
            yield return StartCoroutine(Crewtest_EquipmentReview(2));
            yield return StartCoroutine(Crewtest_EquipmentReview(3));
            yield return StartCoroutine(Crewtest_EquipmentReview(4));

            yield return StartCoroutine(Q.driver.TakeTestScreenshot("6_EndRank20"));
            yield return StartCoroutine(Q.driver.WaitRealTime(2f));

            yield return StartCoroutine(Rank_Up());
        }

        //Run rank 20-30 - rank UP
        [DependencyTest(4), Automation("Crewtest")]
        public IEnumerator Crewtest_Level_30()
        {
            // Same pattern as the earlier bands, with the give argument raised to 10.
            UnityConsoleBroker.SendCommand("give", "mega_production_training 10");

            yield return StartCoroutine(Start_Character());
            yield return StartCoroutine(Q.driver.TakeTestScreenshot("1_StartRank30"));
            yield return StartCoroutine(Q.driver.WaitRealTime(2f));

            yield return StartCoroutine(Crewtest_EquipmentReview(1));
            yield return StartCoroutine(Crewtest_EquipmentReview(2));
            yield return StartCoroutine(Crewtest_EquipmentReview(3));
            yield return StartCoroutine(Crewtest_EquipmentReview(4));

            yield return StartCoroutine(Q.driver.TakeTestScreenshot("6_EndRank30"));
            yield return StartCoroutine(Q.driver.WaitRealTime(2f));

            yield return StartCoroutine(Rank_Up());
        }

        //Run rank 30-40 - rank UP
        [DependencyTest(5), Automation("Crewtest")]
        public IEnumerator Crewtest_Level_40()
        {
            UnityConsoleBroker.SendCommand("give", "mega_production_training 10");

            yield return StartCoroutine(Start_Character());
            yield return StartCoroutine(Q.driver.TakeTestScreenshot("1_StartRank40"));
            yield return StartCoroutine(Q.driver.WaitRealTime(2f));

            yield return StartCoroutine(Crewtest_EquipmentReview(1));
            yield return StartCoroutine(Crewtest_EquipmentReview(2));
            yield return StartCoroutine(Crewtest_EquipmentReview(3));
            yield return StartCoroutine(Crewtest_EquipmentReview(4));

            yield return StartCoroutine(Q.driver.TakeTestScreenshot("6_EndRank40"));
            yield return StartCoroutine(Q.driver.WaitRealTime(2f));

            yield return StartCoroutine(Rank_Up());

        }

        //Run rank 40-50 - rank UP
        [DependencyTest(6), Automation("Crewtest")]
        public IEnumerator Crewtest_Level_50()
        {
            UnityConsoleBroker.SendCommand("give", "mega_production_training 10");

            yield return StartCoroutine(Start_Character());
            yield return StartCoroutine(Q.driver.TakeTestScreenshot("1_StartRank50"));
            yield return StartCoroutine(Q.driver.WaitRealTime(2f));

            yield return StartCoroutine(Crewtest_EquipmentReview(1));
            yield return StartCoroutine(Crewtest_EquipmentReview(2));
            yield return StartCoroutine(Crewtest_EquipmentReview(3));
            yield return StartCoroutine(Crewtest_EquipmentReview(4));

            yield return StartCoroutine(Q.driver.TakeTestScreenshot("6_EndRank50"));
            yield return StartCoroutine(Q.driver.WaitRealTime(2f));

            yield return StartCoroutine(Rank_Up());
        }

        //Run rank 50-60 - rank UP
        [DependencyTest(7), Automation("Crewtest")]
        public IEnumerator Crewtest_Level_60()
        {
            UnityConsoleBroker.SendCommand("give", "mega_production_training 10");

            yield return StartCoroutine(Start_Character());
            yield return StartCoroutine(Q.driver.TakeTestScreenshot("1_StartRank60"));
            yield return StartCoroutine(Q.driver.WaitRealTime(2f));

            yield return StartCoroutine(Crewtest_EquipmentReview(1));
            yield return StartCoroutine(Crewtest_EquipmentReview(2));
            yield return StartCoroutine(Crewtest_EquipmentReview(3));
            yield return StartCoroutine(Crewtest_EquipmentReview(4));

            yield return StartCoroutine(Q.driver.TakeTestScreenshot("6_EndRank60"));
            yield return StartCoroutine(Q.driver.WaitRealTime(2f));

            yield return StartCoroutine(Rank_Up());
        }

        //Run rank 60-70 - rank UP
        [DependencyTest(8), Automation("Crewtest")]
        public IEnumerator Crewtest_Level_70()
        {
            UnityConsoleBroker.SendCommand("give", "mega_production_training 10");

            yield return StartCoroutine(Start_Character());
            yield return StartCoroutine(Q.driver.TakeTestScreenshot("1_StartRank70"));
            yield return StartCoroutine(Q.driver.WaitRealTime(2f));

            yield return StartCoroutine(Crewtest_EquipmentReview(1));
            yield return StartCoroutine(Crewtest_EquipmentReview(2));
            yield return StartCoroutine(Crewtest_EquipmentReview(3));
            yield return StartCoroutine(Crewtest_EquipmentReview(4));

            yield return StartCoroutine(Q.driver.TakeTestScreenshot("6_EndRank70"));
            yield return StartCoroutine(Q.driver.WaitRealTime(2f));

            yield return StartCoroutine(Rank_Up());
        }

        //Run rank 70-80 - rank UP
        [DependencyTest(9), Automation("Crewtest")]
        public IEnumerator Crewtest_Level_80()
        {
            UnityConsoleBroker.SendCommand("give", "mega_production_training 10");

            yield return StartCoroutine(Start_Character());
            yield return StartCoroutine(Q.driver.TakeTestScreenshot("1_StartRank80"));
            yield return StartCoroutine(Q.driver.WaitRealTime(2f));

            yield return StartCoroutine(Crewtest_EquipmentReview(1));
            yield return StartCoroutine(Crewtest_EquipmentReview(2));
            yield return StartCoroutine(Crewtest_EquipmentReview(3));
            yield return StartCoroutine(Crewtest_EquipmentReview(4));

            yield return StartCoroutine(Q.driver.TakeTestScreenshot("6_EndRank80"));
            yield return StartCoroutine(Q.driver.WaitRealTime(2f));

            yield return StartCoroutine(Rank_Up());
        }

        //Run rank 80-90 - rank UP
        [DependencyTest(10), Automation("Crewtest")]
        public IEnumerator Crewtest_Level_90()
        {
            // The argument rises to 20 for this band.
            UnityConsoleBroker.SendCommand("give", "mega_production_training 20");

            yield return StartCoroutine(Start_Character());
            yield return StartCoroutine(Q.driver.TakeTestScreenshot("1_StartRank90"));
            yield return StartCoroutine(Q.driver.WaitRealTime(2f));

            yield return StartCoroutine(Crewtest_EquipmentReview(1));
            yield return StartCoroutine(Crewtest_EquipmentReview(2));
            yield return StartCoroutine(Crewtest_EquipmentReview(3));
            yield return StartCoroutine(Crewtest_EquipmentReview(4));

            yield return StartCoroutine(Q.driver.TakeTestScreenshot("6_EndRank90"));
            yield return StartCoroutine(Q.driver.WaitRealTime(2f));

            yield return StartCoroutine(Rank_Up());
        }

        //Run rank 90-100 - no rank up at max rank
        [DependencyTest(11), Automation("Crewtest")]
        public IEnumerator Crewtest_Level_0100()
        {
            // The final band gives 40 and, unlike every earlier band, ends without calling
            // Rank_Up.
            UnityConsoleBroker.SendCommand("give", "mega_production_training 40");

            yield return StartCoroutine(Start_Character());
            yield return StartCoroutine(Q.driver.TakeTestScreenshot("1_StartRank100"));
            yield return StartCoroutine(Q.driver.WaitRealTime(2f));

            yield return StartCoroutine(Crewtest_EquipmentReview(1));
            yield return StartCoroutine(Crewtest_EquipmentReview(2));
            yield return StartCoroutine(Crewtest_EquipmentReview(3));
            yield return StartCoroutine(Crewtest_EquipmentReview(4));

            // Last screenshot of the sequence. No rank-up follows.
            yield return StartCoroutine(Q.driver.TakeTestScreenshot("6_EndRank100"));
            yield return StartCoroutine(Q.driver.WaitRealTime(2f));
        }

        #endregion
        #region Support Functions

        /// <summary>
        /// Maps equipSlot to a slot object and screenshot prefix, for example 3 to
        /// "equipment_slot_prefab (2)" and "4_equipC". It opens that slot's item, fails if the item
        /// grants a skill missing from crewSkillString or shows a placeholder icon, and then
        /// equips, gets or builds it.
        /// </summary>
        public IEnumerator Crewtest_EquipmentReview(int equipSlot)
        {
            GameObject equipmentSlot = null;
            GameObject parentObject = null;
            GameObject middleLevelObject = null;
            GameObject equipmentSlotObject = null;
            Image equipmentSlotImage;

            yield return StartCoroutine(Q.driver.WaitRealTime(3f));

            // Slots after the first are told apart only by Unity's " (n)" name suffix, so the full
            // path is used.
            switch (equipSlot)
            {
                case 1:
                    equipmentSlot = GameObject.Find("selected_crew/crew_card_xl/normal_group/right_side_buttons/equipment_slot_prefab");
                    testPrefix = "2_equipA";
                    break;
                case 2:
                    equipmentSlot = GameObject.Find("selected_crew/crew_card_xl/normal_group/right_side_buttons/equipment_slot_prefab (1)");
                    testPrefix = "3_equipB";
                    break;
                case 3:
                    equipmentSlot = GameObject.Find("selected_crew/crew_card_xl/normal_group/right_side_buttons/equipment_slot_prefab (2)");
                    testPrefix = "4_equipC";
                    break;
                case 4:
                    equipmentSlot = GameObject.Find("selected_crew/crew_card_xl/normal_group/right_side_buttons/equipment_slot_prefab (3)");
                    testPrefix = "5_equipD";
                    break;
                // For any other value, equipmentSlot stays null and testPrefix keeps its previous
                // value, and both are used below as-is.
                default:
                    Debug.Log("Default equipment switch case?");
                    break;
            }

            // Opens the slot's item slider under crew_details.
            yield return StartCoroutine(Q.driver.Click(Q.driver.FindIn(equipmentSlot, By.Name, "equipment_btn"), "Click on equipment button"));
            yield return StartCoroutine(Q.driver.WaitRealTime(2f));

            parentObject = Q.driver.Find(By.Name, "crew_details");
            middleLevelObject = Q.driver.FindIn(parentObject, By.Name, "item_slider");

            // Clicking the item's reward_bg opens item_info_popup, which is read after the
            // 5-second wait below.
            yield return StartCoroutine(Q.driver.Click(Q.driver.FindIn(middleLevelObject, By.Name, "reward_bg"), "Click object with name reward_bg"));
            yield return StartCoroutine(Q.driver.WaitRealTime(2f));
            yield return StartCoroutine(Q.driver.TakeTestScreenshot(testPrefix));
            yield return StartCoroutine(Q.driver.WaitRealTime(5f));

            parentObject = GameObject.Find("item_info_popup/ItemInfoPopup/bg/item/item_info/equipment_stats");
            // One active child per skill stat the item lists. The count picks how many rows are
            // checked below.
            int equipSkillCount = Q.help.ReturnActiveChildCount(parentObject);

            parentObject = GameObject.Find("item_info_popup/ItemInfoPopup/bg/item/item_info/equipment_stats");

            // Each row's abbreviation is lowercased and must appear in crewSkillString. For
            // example, with "cmddip", a row reading "DIP" passes, while "SEC" reaches
            // Q.assert.Fail.
            switch (equipSkillCount)
            {
                case 1:
                    parentObject = GameObject.Find("item_info_popup/ItemInfoPopup/bg/item/item_info/equipment_stats");
                    // Rows here are taken by index under equipment_stats, not by name as on the
                    // crew card.
                    middleLevelObject = Q.help.ReturnChildByIndex(0, parentObject);
                    middleLevelObject = Q.driver.FindIn(middleLevelObject, By.Name, "skill_abbreviation");

                    if(!crewSkillString.Contains(middleLevelObject.GetComponent<TextMeshProUGUI>().text.ToString().ToLower()))
                    {
                        Q.assert.Fail("The Equipment grants a skill the crew doesn't have");
                    }
                    else
                    {
                        Debug.Log("crewSkillString: " + crewSkillString + " equipSkill2Abbreviation: " + middleLevelObject.GetComponent<TextMeshProUGUI>().text.ToString().ToLower().ToLower());
                    }
                    break;
                // Checks rows 0 and 1 in turn against the same string, with the same rule as the
                // single-row case.
                case 2:
                    parentObject = GameObject.Find("item_info_popup/ItemInfoPopup/bg/item/item_info/equipment_stats");
                    middleLevelObject = Q.help.ReturnChildByIndex(0, parentObject);
                    middleLevelObject = Q.driver.FindIn(middleLevelObject, By.Name, "skill_abbreviation");

                    if (!crewSkillString.Contains(middleLevelObject.GetComponent<TextMeshProUGUI>().text.ToString().ToLower()))
                    {
                        Q.assert.Fail("The Equipment grants a skill the crew doesn't have");
                    }
                    else
                    {
                        Debug.Log("crewSkillString: " + crewSkillString + " equipSkill1Abbreviation: " + middleLevelObject.GetComponent<TextMeshProUGUI>().text.ToString());
                    }

                    parentObject = GameObject.Find("item_info_popup/ItemInfoPopup/bg/item/item_info/equipment_stats");
                    middleLevelObject = Q.help.ReturnChildByIndex(1, parentObject);
                    middleLevelObject = Q.driver.FindIn(middleLevelObject, By.Name, "skill_abbreviation");

                    if (!crewSkillString.Contains(middleLevelObject.GetComponent<TextMeshProUGUI>().text.ToString().ToLower()))
                    {
                        Q.assert.Fail("The Equipment grants a skill the crew doesn't have");
                    }
                    else
                    {
                        Debug.Log("crewSkillString: " + crewSkillString + " equipSkill2Abbreviation: " + middleLevelObject.GetComponent<TextMeshProUGUI>().text.ToString());
                    }

                    break;
                // Checks rows 0 to 2 in turn against the same string.
                case 3:
                    parentObject = GameObject.Find("item_info_popup/ItemInfoPopup/bg/item/item_info/equipment_stats");
                    middleLevelObject = Q.help.ReturnChildByIndex(0, parentObject);
                    middleLevelObject = Q.driver.FindIn(middleLevelObject, By.Name, "skill_abbreviation");

                    if (!crewSkillString.Contains(middleLevelObject.GetComponent<TextMeshProUGUI>().text.ToString().ToLower()))
                    {
                        Q.assert.Fail("The Equipment grants a skill the crew doesn't have");
                    }
                    else
                    {
                        Debug.Log("crewSkillString: " + crewSkillString + " equipSkill1Abbreviation: " + middleLevelObject.GetComponent<TextMeshProUGUI>().text.ToString());
                    }

                    parentObject = GameObject.Find("item_info_popup/ItemInfoPopup/bg/item/item_info/equipment_stats");
                    middleLevelObject = Q.help.ReturnChildByIndex(1, parentObject);
                    middleLevelObject = Q.driver.FindIn(middleLevelObject, By.Name, "skill_abbreviation");

                    if (!crewSkillString.Contains(middleLevelObject.GetComponent<TextMeshProUGUI>().text.ToString().ToLower()))
                    {
                        Q.assert.Fail("The Equipment grants a skill the crew doesn't have");
                    }
                    else
                    {
                        Debug.Log("crewSkillString: " + crewSkillString + " equipSkill2Abbreviation: " + middleLevelObject.GetComponent<TextMeshProUGUI>().text.ToString());
                    }

                    parentObject = GameObject.Find("item_info_popup/ItemInfoPopup/bg/item/item_info/equipment_stats");
                    middleLevelObject = Q.help.ReturnChildByIndex(2, parentObject);
                    middleLevelObject = Q.driver.FindIn(middleLevelObject, By.Name, "skill_abbreviation");

                    if (!crewSkillString.Contains(middleLevelObject.GetComponent<TextMeshProUGUI>().text.ToString().ToLower()))
                    {
                        Q.assert.Fail("The Equipment grants a skill the crew doesn't have");
                    }
                    else
                    {
                        Debug.Log("crewSkillString: " + crewSkillString + " equipSkill3Abbreviation: " + middleLevelObject.GetComponent<TextMeshProUGUI>().text.ToString().ToLower());
                    }

                    break;
                // A count of 0 or more than 3 skips the skill check entirely and continues to the
                // icon and equip steps.
                default:
                    Debug.Log("Bad equip skill count");
                    break;
            }

            yield return StartCoroutine(Q.driver.WaitRealTime(1f));

            parentObject = Q.driver.Find(By.Name, "item_info_popup");
            // Clicks the popup's invisibleButton, returning to the item slider before the slot is
            // inspected again.
            yield return StartCoroutine(Q.driver.Click(Q.driver.FindIn(parentObject, By.Name, "invisibleButton"), "Click object with name invisibleButton"));
            yield return StartCoroutine(Q.driver.WaitRealTime(2f));

            // The slot's reward_image holds the sprite that shows what item occupies the slot.
            equipmentSlotObject = Q.driver.FindIn(equipmentSlot, By.Name, "reward_image");

            Debug.Log("equipmentSlotObject: " + equipmentSlotObject.name);

            equipmentSlotImage = equipmentSlotObject.GetComponent<Image>();

            Debug.Log("equipmentSlotImage: " + equipmentSlotImage.name);

            //Add fail if the image is missing
            if (equipmentSlotImage && equipmentSlotImage.sprite != null && equipmentSlotImage.sprite.name.Contains("box02_icon"))
            {
                yield return StartCoroutine(Q.driver.TakeTestScreenshot("MissingIcon"));
                yield return StartCoroutine(Q.driver.WaitRealTime(2f));
                Q.assert.Fail("The Equipment is missing an image");
                yield break;
            }
            
            // A plus_icon image under the slot means the item can be equipped straight from the
            // slider, so btn_equip is pressed and the review ends there.
            if (Q.help.CheckForChildWithImageName("plus_icon", equipmentSlot))
            {
                parentObject = Q.driver.Find(By.Name, "crew_details");
                middleLevelObject = Q.driver.FindIn(parentObject, By.Name, "item_slider");

                yield return StartCoroutine(Q.driver.Click(Q.driver.FindIn(middleLevelObject, By.Name, "btn_equip"), "Click object with name btn_equip"));
                yield return StartCoroutine(Q.driver.WaitRealTime(2f));

                yield break;
            }
            
            // Otherwise the item must first be obtained, so btn_action_get is pressed and given 5
            // seconds to open its panel.
            parentObject = Q.driver.Find(By.Name, "crew_details");
            middleLevelObject = Q.driver.FindIn(parentObject, By.Name, "item_slider");

            yield return StartCoroutine(Q.driver.Click(Q.driver.FindIn(middleLevelObject, By.Name, "btn_action_get"), "Click object with name btn_action_get"));
            yield return StartCoroutine(Q.driver.WaitRealTime(5f));
            
            //This code opens a Cheat UI if it detects the appropriate objects

            if (Q.help.ConfirmObjectPresence("equip_get_panel"))
            {
                yield return StartCoroutine(Cheat_Get());
            }
            else if (!Q.help.ConfirmObjectPresence("equip_get_panel"))
            {
                yield return StartCoroutine(Cheat_Build());
            }
            
            // Settle time so the next slot's review starts from a stable screen.
            yield return StartCoroutine(Q.driver.WaitRealTime(2f));
        }

        /// <summary>
        /// Picks the first listed source entry in get_item_panel, found by its runtime "(Clone)"
        /// name, then returns to item_slider and presses btn_equip. Both panels are looked up under
        /// the same crew_details object.
        /// </summary>
        public IEnumerator Cheat_Get()
        {
            GameObject parentObject = null;
            GameObject middleLevelObject = null;

            parentObject = Q.driver.Find(By.Name, "crew_details");
            middleLevelObject = Q.driver.FindIn(parentObject, By.Name, "get_item_panel");

            // The "(Clone)" suffix is part of the name Unity gives instantiated objects, so it
            // must match exactly.
            yield return StartCoroutine(Q.driver.Click(Q.driver.FindIn(middleLevelObject, By.Name, "equip_quest_list_item2(Clone)"), "Click object with name equip_quest_list_item2"));
            yield return StartCoroutine(Q.driver.WaitRealTime(2f));

            middleLevelObject = Q.driver.FindIn(parentObject, By.Name, "item_slider");

            yield return StartCoroutine(Q.driver.Click(Q.driver.FindIn(middleLevelObject, By.Name, "btn_equip"), "Click object with name btn_equip"));
            yield return StartCoroutine(Q.driver.WaitRealTime(2f));

        }

        /// <summary>
        /// Buys the item from item_slider and then clicks through two confirm buttons. Both are
        /// looked up in the confirm_popup_panel object found once, so both must live in that same
        /// panel.
        /// </summary>
        public IEnumerator Cheat_Build()
        {
            GameObject parentObject = null;
            GameObject middleLevelObject = null;

            parentObject = Q.driver.Find(By.Name, "crew_details");
            middleLevelObject = Q.driver.FindIn(parentObject, By.Name, "item_slider");

            yield return StartCoroutine(Q.driver.Click(Q.driver.FindIn(middleLevelObject, By.Name, "buy_button"), "Click object with name buy_button"));
            yield return StartCoroutine(Q.driver.WaitRealTime(2f));

            parentObject = Q.driver.Find(By.Name, "confirm_popup_panel");

            yield return StartCoroutine(Q.driver.Click(Q.driver.FindIn(parentObject, By.Name, "confirmBigBtn"), "Click object with name confirmBigBtn"));
            yield return StartCoroutine(Q.driver.WaitRealTime(3f));

            // The second confirm follows a 3-second wait so the first button's result has
            // appeared.
            yield return StartCoroutine(Q.driver.Click(Q.driver.FindIn(parentObject, By.Name, "confirmBtn"), "Click object with name confirmBtn"));
            yield return StartCoroutine(Q.driver.WaitRealTime(2f));

        }

        /// <summary>
        /// Opens the crew card, taps Train, then clicks the fifth child of item_list until the two
        /// level labels show the same text. The labels are read after each click and wait.
        /// </summary>
        public IEnumerator Start_Character()
        {
            GameObject currentCrewLevelObject = null;
            GameObject maxCrewLevelObject = null;
            GameObject megaTrainingTarget = null;

            yield return StartCoroutine(Q.driver.WaitRealTime(2f));

            // The same HUD path as Crewtest_Details is used to reach the crew list, because each
            // level test starts from the main screen after SetUp.
            GameObject parentObject = Q.driver.Find(By.Name, "hud_hideable");

            yield return StartCoroutine(Q.driver.Click(Q.driver.FindIn(parentObject, By.Name, "btn_crew"), "Open Crew UI"));

            // Wait for crew list page to load
            yield return StartCoroutine(Q.driver.WaitRealTime(3f));

            //Click to select the crew
            yield return StartCoroutine(Q.driver.Click(Q.help.FindCrewTestCard(), "Tap on Crew to Test in Crew UI"));
            yield return StartCoroutine(Q.driver.WaitRealTime(2f));

            parentObject = Q.driver.Find(By.Name, "crew_details");

            GameObject middleLevelObject = Q.driver.FindIn(parentObject, By.Name, "selected_crew_panel");

            // add_xp_btn opens the training item list that the loop below clicks through.
            yield return StartCoroutine(Q.driver.Click(Q.driver.FindIn(middleLevelObject, By.Name, "add_xp_btn"), "Tap Train button"));

            yield return StartCoroutine(Q.driver.WaitRealTime(4f));

            parentObject = Q.driver.Find(By.Name, "item_list");

            // Being a do-while loop, it always clicks at least once, even if the labels already
            // matched.
            do
            {
                yield return StartCoroutine(Q.driver.WaitRealTime(3f));

                // item_list and both labels are found again on every pass, so the references are
                // current after each click.
                parentObject = Q.driver.Find(By.Name, "item_list");
                currentCrewLevelObject = GameObject.Find("maxLevel_number_txt");
                maxCrewLevelObject = GameObject.Find("level_number_txt");

                yield return StartCoroutine(Q.driver.WaitRealTime(2f));

                // Index 4 is the fifth child of item_list, the same entry on every pass.
                megaTrainingTarget = Q.help.ReturnChildByIndex(4, parentObject);

                yield return StartCoroutine(Q.driver.Click(megaTrainingTarget, "click on mega training"));
                yield return StartCoroutine(Q.driver.WaitRealTime(2f));

            } while (currentCrewLevelObject.GetComponent<TextMeshProUGUI>().text.ToString() != maxCrewLevelObject.GetComponent<TextMeshProUGUI>().text.ToString());

            // Reached only once the text of the two level labels is equal.
            Debug.Log("Complete start_character");

            yield return StartCoroutine(Q.driver.WaitRealTime(2f));
        }

        /// <summary>
        /// Waits, then presses btn_equip_rank_up inside selected_crew_panel. Every band except the
        /// last calls it after reviewing equipment.
        /// </summary>
        public IEnumerator Rank_Up()
        {
            yield return StartCoroutine(Q.driver.WaitRealTime(2f));

            GameObject parentObject = Q.driver.Find(By.Name, "crew_details");

            GameObject middleLevelObject = Q.driver.FindIn(parentObject, By.Name, "selected_crew_panel");

            yield return StartCoroutine(Q.driver.Click(Q.driver.FindIn(middleLevelObject, By.Name, "btn_equip_rank_up"), "Click object with name btn_equip_rank_up"));
            yield return StartCoroutine(Q.driver.WaitRealTime(2f));

        }


        // GET CREW TO TEST FROM AUTOMATION SERVER
        public IEnumerator GetCrewSymbolFromURL()
        {
            // The server address comes from Config key "automation_server". The response is read
            // after a fixed 6-second wait rather than by yielding on the request itself.
            WWW myWww = new WWW(Config.GetString("automation_server"));
            yield return StartCoroutine(Q.driver.WaitRealTime(6f));
            crewSymbol = myWww.text;
            if (crewSymbol == null || crewSymbol == string.Empty)
            {
                // A null or empty response fails the test, because nothing else supplies
                // crewSymbol.
                Q.assert.Fail("Automation doesn't know what crew to test");
            }
        }

        // This is the function which clears the Immortalized Crew Moment prompt
        public IEnumerator AcceptImmortalized()
        {
            // Clicks crew_moments' confirm_button under crew_details, then waits 2 seconds.
            GameObject parentObject = null;
            GameObject middleLevelObject = null;

            parentObject = Q.driver.Find(By.Name, "crew_details");
            middleLevelObject = Q.driver.FindIn(parentObject, By.Name, "crew_moments");

            yield return StartCoroutine(Q.driver.Click(Q.driver.FindIn(middleLevelObject, By.Name, "confirm_button"), "Click object with name confirm_button"));
            yield return StartCoroutine(Q.driver.WaitRealTime(2f));
        }


        // Runs after every test
        [TearDown]
        public IEnumerator TearDown()
        {
            // Only waits one frame. Nothing is reset between tests, so the fields keep their
            // values for the next test.
            yield return null;
        }

#endregion
    }
}
