/*
 * Exposes the contest panel's crew cards, the skills relevant to the current contest and its
 * engage, result, revive, reward and debuff buttons. GetRandomCrewThatCanWinCurrentContest
 * combines items_crewCard, items_contestRelevantSkills and the panel's opponent display. It keeps
 * each crew card whose shown proficiency in some contest-relevant skill reaches the opponent's,
 * then returns one of those cards through Random().
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using NorreTra;

namespace TrilleonAutomation
{
    public class ContestPanelTestObject : MonoBehaviour
    {
        public static ContestPanelTestObject steps
        {
            get
            {
                ContestPanelTestObject behaviorObj = AutomationMaster.StaticSelf.GetComponent<ContestPanelTestObject>();

                if (behaviorObj == null)
                {
                    return AutomationMaster.StaticSelf.AddComponent<ContestPanelTestObject>();
                }

                return behaviorObj;
            }
        }

        public static ContestPanel primary
        {
            get { return UIMgr.Instance.FindPanel<ContestPanel>(); }
        }

        /// <summary>
        /// Collects every "crew_card_gauntlet" object under the panel and converts the list to
        /// GauntletCrewPrefab components with ToComponenentList.
        /// </summary>
        public static List<GauntletCrewPrefab> items_crewCard
        {
            get { return Q.driver.FindAllIn(primary, By.Name, "crew_card_gauntlet", true).ToComponenentList<GauntletCrewPrefab>(); }
        }

        public static GameObject obj_contestSkillsContainer
        {
            get { return Q.driver.FindIn(primary, By.Name, "skill_canvas", true); }
        }

        public static Button button_engage
        {
            get { return primary.btnEngage; }
        }

        public static Button button_continue
        {
            get { return primary.btnResults; }
        }

        public static Button button_revive
        {
            get { return primary.btnRevive.button; }
        }

        public static Button button_continueTrophiesResults
        {
            get { return primary.btnResults2; }
        }

        public static Button button_acceptReward
        {
            get { return primary.btnReward; }
        }

        public static Button button_acknowledgeDebuff
        {
            get { return primary.btnGauntlet; }
        }

        /// <summary>
        /// Searches only inside the "skill_canvas" container, by the name "skill (".
        /// </summary>
        public static List<SkillDisplay> items_contestRelevantSkills
        {
            get { return Q.driver.FindAllIn(obj_contestSkillsContainer, By.Name, "skill (", true).ToComponenentList<SkillDisplay>(); }
        }

        /// <summary>
        /// Checks skillOne, skillTwo and skillThree in order and accepts a card on the first skill
        /// that qualifies. A skill qualifies when it appears in items_contestRelevantSkills and its
        /// minProfTxt value is at least the opponent's. The opponent value comes from
        /// opponentDisplay.skillOne when the skill equals primary.primarySkill.skill, and from
        /// skillTwo otherwise. Example: 12 against 12 passes, 11 against 12 fails.
        /// </summary>
        public static GameObject GetRandomCrewThatCanWinCurrentContest()
        {
            List<GauntletCrewPrefab> crewCan = items_crewCard.FindAll(x =>
            {
                // The relevant-skill lookup runs again for every crew card, because it sits inside
                // the predicate.
                List<SkillDisplay> skillsCurrent = items_contestRelevantSkills;
                if (x.skillOne != null)
                {
                    List<SkillDisplay> items1 = skillsCurrent.FindAll(y => y.skill == x.skillOne.skill);
                    // skill1 stays null when this skill is not contest-relevant, which makes the
                    // comparison below skip it.
                    TextMeshProUGUI skill1 = items1.Any() ? (x.skillOne.skill == primary.primarySkill.skill ? primary.opponentDisplay.skillOne : primary.opponentDisplay.skillTwo).minProfTxt : null;
                    if (skill1 != null && x.skillOne.minProfTxt.text.ToInt() >= skill1.text.ToInt())
                    {
                        return true;
                    }
                }

                if (x.skillTwo != null)
                {
                    List<SkillDisplay> items2 = skillsCurrent.FindAll(y => y.skill == x.skillTwo.skill);
                    TextMeshProUGUI skill2 = items2.Any() ? (x.skillTwo.skill == primary.primarySkill.skill ? primary.opponentDisplay.skillOne : primary.opponentDisplay.skillTwo).minProfTxt : null;
                    if (skill2 != null && x.skillTwo.minProfTxt.text.ToInt() >= skill2.text.ToInt())
                    {
                        return true;
                    }
                }

                if (x.skillThree != null)
                {
                    List<SkillDisplay> items3 = skillsCurrent.FindAll(y => y.skill == x.skillThree.skill);
                    TextMeshProUGUI skill3 = items3.Any() ? (x.skillThree.skill == primary.primarySkill.skill ? primary.opponentDisplay.skillOne : primary.opponentDisplay.skillTwo).minProfTxt : null;
                    if (skill3 != null && x.skillThree.minProfTxt.text.ToInt() >= skill3.text.ToInt())
                    {
                        return true;
                    }
                }

                return false;
            });
            // Returns null when no crew card qualifies.
            return crewCan.Any() ? crewCan.Random().gameObject : null;
        }
    }
}
