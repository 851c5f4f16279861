/*
 * Reads the crew details panel: its close button, the full crew list held by the SelectCrewPanel
 * under "select_crew_panel", and crew cards found by portrait texture name. GetSpecificCrewCard
 * walks every "card_square(Clone)" card and uses GetPortraitNameFromCrew to compare each card's
 * trimmed texture name with the requested text.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using NorreTra;

namespace TrilleonAutomation
{
    public class CrewDetailsPanelTestObject : MonoBehaviour
    {
        public static CrewDetailsPanelTestObject steps
        {
            get
            {
                CrewDetailsPanelTestObject behaviorObj = AutomationMaster.StaticSelf.GetComponent<CrewDetailsPanelTestObject>();

                if (behaviorObj == null)
                {
                    return AutomationMaster.StaticSelf.AddComponent<CrewDetailsPanelTestObject>();
                }

                return behaviorObj;
            }
        }

        public static UIPanel primary
        {
            get { return UIMgr.Instance.FindPanel<CrewDetailsPanel>(); }
        }

        public static Button button_close
        {
            get { return primary.EscapeButton; }
        }

        /// <summary>
        /// When "select_crew_panel" is missing, it reports a failure through Q.assert and returns
        /// an empty list rather than null.
        /// </summary>
        public static List<Crew> crew_all
        {
            get
            {
                List<Crew> crew = new List<Crew>();
                GameObject crewPanel = Q.driver.FindIn(primary, By.Name, "select_crew_panel", true);

                if (crewPanel == null)
                {
                    Q.assert.Fail("Could not find SelectCrewPanel script to retrieve full crew list.", FailureContext.Default, new int[0]);
                }
                else
                {
                    crew = crewPanel.GetComponent<SelectCrewPanel>().AllCrew;
                }

                return crew;
            }
        }

        /// <summary>
        /// Returns the first card, in lookup order, whose portrait name equals the argument or
        /// contains the argument lowercased, and returns null if none match. Only the argument is
        /// lowercased, so "Cap" matches a portrait "ship_cap" but not "ship_Cap". An empty argument
        /// matches the first card.
        /// </summary>
        public static GameObject GetSpecificCrewCard(string sourceImageNameEqualsOrContains)
        {
            var crewCards = Q.driver.FindAllIn(primary, By.Name, "card_square(Clone)", true);
            for (var i = 0; i < crewCards.Count; i++)
            {
                var portrait = GetPortraitNameFromCrew(crewCards[i], "portrait");
                if (portrait == sourceImageNameEqualsOrContains || portrait.Contains(sourceImageNameEqualsOrContains.ToLower()))
                {
                    return crewCards[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Takes the Image texture name of the named child and drops everything from its last
        /// underscore on, so "abc_def_3" gives "abc_def". A name with no underscore makes
        /// LastIndexOf return -1, and Substring then throws. The method returns an empty string
        /// when the child or its Image is missing.
        /// </summary>
        public static string GetPortraitNameFromCrew(GameObject crewCard, string portraitObjectName)
        {
            GameObject obj = Q.driver.FindIn(crewCard, By.Name, portraitObjectName, false);
            if (obj != null && obj.GetComponent<Image>() != null)
            {
                var objName = obj.GetComponent<Image>().mainTexture.name;
                var param = objName.LastIndexOf('_');
                return objName.Substring(0, param);
            }

            return string.Empty;
        }
    }
}
