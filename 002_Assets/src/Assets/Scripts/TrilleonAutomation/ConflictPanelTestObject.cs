/*
 * Exposes the conflict panel's crew cards, each card's skill values, its conflict buttons and its
 * challenge-result widgets as static accessors that look the panel up through UIMgr on every read.
 * Step_FindBestCharacterToUse ties these together. It builds a CrewCardConflictPanel record for
 * each card from cards_crew and skillsForCrewCard, then compares each card's value for the first
 * conflict button's skill against that button's difficulty to choose a card index. The steps
 * property returns a CinematicBarsPanelTestObject component on AutomationMaster.StaticSelf, adding
 * one when none is attached.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using NorreTra;

namespace TrilleonAutomation
{
    public class ConflictPanelTestObject : MonoBehaviour
    {
        /// <summary>
        /// Reads the component from AutomationMaster.StaticSelf and adds it only when absent, so
        /// repeated reads share one instance.
        /// </summary>
        public static CinematicBarsPanelTestObject steps
        {
            get
            {
                CinematicBarsPanelTestObject behaviorObj = AutomationMaster.StaticSelf.GetComponent<CinematicBarsPanelTestObject>();

                if (behaviorObj == null)
                {
                    return AutomationMaster.StaticSelf.AddComponent<CinematicBarsPanelTestObject>();
                }

                return behaviorObj;
            }
        }

        public static ConflictPanel primary
        {
            get { return UIMgr.Instance.FindPanel<ConflictPanel>(); }
        }

        /// <summary>
        /// Keeps the order of primary.crewCards, so an index into this list is the same index
        /// Step_FindBestCharacterToUse returns.
        /// </summary>
        public static List<GameObject> cards_crew
        {
            get
            {
                List<CrewCard> items = primary.crewCards.ToList();
                List<GameObject> retVal = new List<GameObject>();
                for (int i = 0; i < items.Count; i++)
                {
                    retVal.Add(items[i].gameObject);
                }

                return retVal;
            }
        }

        /// <summary>
        /// Pairs each object named "skillHolder0" under crewCard with the integer in its valueTxt.
        /// int.Parse throws if that text is not a plain integer, and a card with no such objects
        /// yields an empty list.
        /// </summary>
        public static List<KeyValuePair<Skill, int>> skillsForCrewCard(GameObject crewCard)
        {
            List<GameObject> skills = Q.driver.FindAllIn(crewCard, By.Name, "skillHolder0", true);
            List<KeyValuePair<Skill, int>> retVal = new List<KeyValuePair<Skill, int>>();
            for (int i = 0; i < skills.Count; i++)
            {
                retVal.Add(new KeyValuePair<Skill, int>(skills[i].GetComponent<SkillDisplay>().skill, int.Parse(skills[i].GetComponent<SkillDisplay>().valueTxt.text)));
            }

            return retVal;
        }

        /// <summary>
        /// Keeps the order of primary.conflictButtons, so entry 0 is the button whose challenge
        /// current_skill(0) and current_difficulty(0) read.
        /// </summary>
        public static List<Button> buttons_conflict
        {
            get
            {
                List<ConflictButton> items = primary.conflictButtons.ToList();
                List<Button> retVal = new List<Button>();
                for (int i = 0; i < items.Count; i++)
                {
                    retVal.Add(items[i].button);
                }

                return retVal;
            }
        }

        /// <summary>
        /// buttonIndex indexes primary.conflictButtons directly, so a value out of range throws.
        /// </summary>
        public static Skill current_skill(int buttonIndex)
        {
            return primary.conflictButtons[buttonIndex].challenge.skill;
        }

        public static int current_difficulty(int buttonIndex)
        {
            return primary.conflictButtons[buttonIndex].challenge.difficulty;
        }

        public static GameObject obj_conflictRollArea
        {
            get { return primary.challengeResult.gameObject; }
        }

        public static Button button_challengeResult
        {
            get { return primary.challengeResult.btn; }
        }

        public static TMPro.TextMeshProUGUI gui_result
        {
            get { return primary.challengeResult.narrativeText; }
        }

        public static string string_result
        {
            get { return primary.challengeResult.narrativeText.text; }
        }

        /// <summary>
        /// Returns the first card, in cards_crew order, whose value for button 0's skill is
        /// strictly above the difficulty. Otherwise it returns the card with the highest value for
        /// that skill, or 0 when no card has the skill with a value above 0. Example: difficulty 5
        /// and values 3, 4, 4 give index 1, because the later tie is not strictly higher; values 3,
        /// 6 return 1 at once.
        /// </summary>
        public static int Step_FindBestCharacterToUse()
        {
            List<GameObject> crewCards = cards_crew;
            List<CrewCardConflictPanel> ccp = new List<CrewCardConflictPanel>();
            for (int i = 0; i < crewCards.Count; i++)
            {
                CrewCardConflictPanel item = new CrewCardConflictPanel();
                item.card = crewCards[i];
                item.index = i;
                item.skills = skillsForCrewCard(crewCards[i]);
                ccp.Add(item);
            }
            using (var skillEnumerator = ccp.GetEnumerator())
            {
                // Only the first conflict button's challenge is weighed, matching the click on
                // buttons_conflict.First() in DisputePanelTestObject.RunDispute.
                var skill = current_skill(0);
                var diff = current_difficulty(0);
                int index = 0;
                int higher = 0;
                while (skillEnumerator.MoveNext())
                {
                    // If a card lists the same skill more than once, only the first entry counts.
                    List<KeyValuePair<Skill, int>> findSkill = skillEnumerator.Current.skills.FindAll((x) => x.Key == skill);
                    if (findSkill.Any())
                    {
                        if (findSkill.First().Value > diff)
                        {
                            return skillEnumerator.Current.index;
                        }
                        else if (findSkill.First().Value > higher)
                        {
                            higher = findSkill.First().Value;
                            index = skillEnumerator.Current.index;
                        }
                    }
                }

                return index;
            }
        }
    }
}
