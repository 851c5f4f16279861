/*
 * Drives a whole dispute, from crew selection to rewards, as a coroutine across the conflict
 * crew-select panel, ConflictPanelTestObject and the rewards and level-up panels. RunDispute fills
 * three crew slots, using named crew from its argument first and random unchosen crew for the
 * rest, and calls ScrollToIndex before each card click. It then presses energize and plays up to
 * five conflict rounds; each round picks a card with Step_FindBestCharacterToUse, uses the first
 * conflict button and clicks through the challenge result. Both methods call StartCoroutine, so
 * they run on the component instance that steps provides.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using NorreTra;

namespace TrilleonAutomation
{
    public class DisputePanelTestObject : MonoBehaviour
    {
        /// <summary>
        /// Backing list for buttons_quest.
        /// </summary>
        private static List<GameObject> _buttons_quest;
        public static DisputePanelTestObject steps
        {
            get
            {
                DisputePanelTestObject behaviorObj = AutomationMaster.StaticSelf.GetComponent<DisputePanelTestObject>();

                if (behaviorObj == null)
                {
                    return AutomationMaster.StaticSelf.AddComponent<DisputePanelTestObject>();
                }

                return behaviorObj;
            }
        }

        public static DisputePanel primary
        {
            get { return UIMgr.Instance.FindPanel<DisputePanel>(); }
        }

        /// <summary>
        /// Replaces the backing list with a new empty one on every read, so the search always runs
        /// against the current panel. Returns null rather than an empty list when no
        /// "timeline_quest_item" exists.
        /// </summary>
        public static List<GameObject> buttons_quest
        {
            get
            {
                _buttons_quest = new List<GameObject>();
                if (!_buttons_quest.Any())
                {
                    _buttons_quest.AddRange(Q.driver.FindAllIn(primary.gameObject, By.Name, "timeline_quest_item", true));
                }

                return _buttons_quest.Any() ? _buttons_quest : null;
            }
        }

        public static string string_storyQuestText
        {
            get { return primary.storyQuestText.text; }
        }

        public static TMPro.TextMeshProUGUI gui_storyQuestText
        {
            get { return primary.storyQuestText; }
        }

        public static List<GameObject> button_disputeFaction
        {
            get { return Q.driver.FindAllIn(primary, By.Name, "timeline_resolution_item", true); }
        }

        /// <summary>
        /// Normal, Elite and Epic map to tl's low, medium and high difficulty buttons.
        /// </summary>
        public static GameObject button_difficultyNormal
        {
            get { return primary.tl.diffLowBtn.gameObject; }
        }

        public static GameObject button_difficultyElite
        {
            get { return primary.tl.diffMedBtn.gameObject; }
        }

        public static GameObject button_difficultyEpic
        {
            get { return primary.tl.diffHighBtn.gameObject; }
        }

        /// <summary>
        /// Each crew entry is matched against crew names by Value.Key only; its Key and Value.Value
        /// are not read here. The first crew.Count slots, up to three, take named crew, and entries
        /// past the third are never used.
        /// </summary>
        public IEnumerator RunDispute(List<KeyValuePair<string, KeyValuePair<string, string>>> crew = null)
        {
            if (crew == null)
            {
                crew = new List<KeyValuePair<string, KeyValuePair<string, string>>>();
            }

            int index = 0;
            // The slot count is fixed at three, so crew_slots must hold at least three entries.
            int slotsToFill = 3;
            List<GameObject> crew_slots = ConflictCrewSelectPanelTestObject.items_crewSlots;
            List<string> chosenCrew = new List<string>();
            while (slotsToFill > 0)
            {
                int indexNext = 0;
                if (crew.Count > index)
                {
                    yield return StartCoroutine(Q.driver.Click(crew_slots[index], "Could not select first crew slot for engagement."));
                    yield return StartCoroutine(Q.driver.WaitRealTime(0.25f));
                    // The list is scrolled to the named crew's position in crew_all before
                    // crewCards_all is read; the card is then matched by exact crewName text.
                    // indexNext is -1 when no crew name contains the key.
                    indexNext = ConflictCrewSelectPanelTestObject.crew_all.FindIndex(x => x.name.Contains(crew[index].Value.Key));
                    yield return StartCoroutine(ScrollToIndex(indexNext));
                    yield return StartCoroutine(Q.driver.WaitRealTime(0.25f));
                    List<CrewCard> crewCards = ConflictCrewSelectPanelTestObject.crewCards_all;
                    CrewCard chosen = crewCards.Find(x => x.crewName.text == crew[index].Value.Key);
                    chosenCrew.Add(chosen.crewName.text);
                    yield return StartCoroutine(Q.driver.Click(chosen, "Could not select crew card for engagement."));
                }
                else
                {
                    yield return StartCoroutine(Q.driver.Click(crew_slots[index], "Could not select first crew slot for engagement."));
                    yield return StartCoroutine(Q.driver.WaitRealTime(0.25f));
                    // Picks at random among crew_all, leaving out every crew named in the argument
                    // and any already chosen, where chosen means equal to or containing a chosen
                    // name.
                    Crew crewObj = ConflictCrewSelectPanelTestObject.crew_all.FindAll(x => !crew.FindAll(y => y.Value.Key == x.name).Any() && !chosenCrew.Any(c => c == x.name || x.name.Contains(c))).Random();
                    indexNext = ConflictCrewSelectPanelTestObject.crew_all.FindIndexOf(crewObj);
                    yield return StartCoroutine(ScrollToIndex(indexNext));
                    yield return StartCoroutine(Q.driver.WaitRealTime(0.25f));
                    List<CrewCard> crewCards = ConflictCrewSelectPanelTestObject.crewCards_all;
                    // Accepts a card whose text equals, or is contained in, crewObj's name.
                    CrewCard chosen = crewCards.Find(x => (crewObj.name.Contains(x.crewName.text) || crewObj.name == x.crewName.text) && !chosenCrew.FindAll(c => c.Contains(crewObj.name)).Any());
                    chosenCrew.Add(chosen.crewName.text);
                    yield return StartCoroutine(Q.driver.Click(chosen, "Could not select crew card for engagement."));
                }

                index++;
                slotsToFill--;
            }

            yield return StartCoroutine(Q.driver.Click(ConflictCrewSelectPanelTestObject.button_energize, "Could not select energize button to begin dispute."));

            // maxNodes caps play at five rounds; the loop also stops once the first crew card is
            // no longer active, visible and interactable.
            int maxNodes = 5;
            while (Q.driver.IsActiveVisibleAndInteractable(ConflictPanelTestObject.cards_crew.First()) && maxNodes > 0)
            {
                int card_index_to_use = ConflictPanelTestObject.Step_FindBestCharacterToUse();
                yield return StartCoroutine(Q.driver.Click(ConflictPanelTestObject.cards_crew[card_index_to_use], "Select crew card."));
                yield return StartCoroutine(Q.driver.Click(ConflictPanelTestObject.buttons_conflict.First(), "Select first conflict"));
                // Waits for the result area to appear, then clicks its button every half second
                // until the area is no longer active, visible and interactable.
                yield return StartCoroutine(Q.driver.WaitForCondition(ConflictPanelTestObject.obj_conflictRollArea, Condition.IsActiveVisibleAndInteractable, string.Empty, "Click through challenge result display."));
                yield return StartCoroutine(Q.driver.WaitRealTime(0.5f));
                while (Q.driver.IsActiveVisibleAndInteractable(ConflictPanelTestObject.obj_conflictRollArea))
                {
                    yield return StartCoroutine(Q.driver.Click(ConflictPanelTestObject.button_challengeResult, "Click through challenge result display.", 0.5f));
                }

                yield return StartCoroutine(Q.driver.WaitRealTime(0.5f));
                maxNodes--;
            }

            // The rewards continue click goes through Click with a failure message; the level-up
            // continue goes through TryClick with 1f instead.
            yield return StartCoroutine(Q.driver.Click(RewardsPanelTestObject.button_continue, "Could not select continue button on rewards panel."));
            yield return StartCoroutine(Q.driver.TryClick(LevelUpPanelTestObject.button_continue, 1f));
        }

        /// <summary>
        /// Polls once a second for generated crew cards, up to 31 checks while the counter runs
        /// from 0 to 30, and reports a failure through Q.assert when the counter ends above 30. It
        /// then scrolls "crew_scroller" so that item itemToFocusOn of the panel's crewList comes
        /// into view, and waits one more second.
        /// </summary>
        public IEnumerator ScrollToIndex(int itemToFocusOn)
        {
            int waitTimeTotal = 0;
            int waitTimeMax = 30;
            bool continueOn = false;
            while (!continueOn && waitTimeTotal <= waitTimeMax)
            {
                continueOn = ConflictCrewSelectPanelTestObject.items_crewCards.Any();
                yield return StartCoroutine(Q.driver.WaitRealTime(1.0f));
                waitTimeTotal++;
            }

            if (waitTimeTotal > waitTimeMax)
            {
                Q.assert.Fail("Crew cards did not get generated after clicking crew slot in ConflictPanel.");
            }

            GameObject select_crew_panel = Q.driver.FindIn(ConflictCrewSelectPanelTestObject.primary, By.Name, "select_crew_panel", true);
            GameObject select_crew_rect = Q.driver.FindIn(ConflictCrewSelectPanelTestObject.primary, By.Name, "crew_scroller", true);
            if (select_crew_panel == null || select_crew_rect == null)
            {
                Q.assert.Fail("Crew card scrollbar could not be found.");
            }

            SelectCrewPanel panel = select_crew_panel.GetComponent<SelectCrewPanel>();
            Q.help.ScrollToIndex(panel.crewList, select_crew_rect, itemToFocusOn);
            yield return StartCoroutine(Q.driver.WaitRealTime(1.0f));
        }
    }
}
