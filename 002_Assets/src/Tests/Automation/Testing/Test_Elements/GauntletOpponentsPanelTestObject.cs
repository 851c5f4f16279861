/*
 * Lets tests find gauntlet opponent cards and their engage buttons: objs_opponentCards searches
 * the live GauntletOpponentsPanel for every card, and GetButtonFromOpponentCard searches one
 * chosen card for its engage_btn. steps reuses or attaches this component on the automation
 * master.
 */
using UnityEngine;
using TrilleonAutomation;
using System.Collections.Generic;

namespace TrilleonAutomation
{
    public class GauntletOpponentsPanelTestObject : MonoBehaviour
    {
        public static GauntletOpponentsPanelTestObject steps
        {
            get
            {
                GauntletOpponentsPanelTestObject tempSteps = AutomationMaster.StaticSelf.GetComponent<GauntletOpponentsPanelTestObject>();
                if (tempSteps == null)
                {
                    return AutomationMaster.StaticSelf.AddComponent<GauntletOpponentsPanelTestObject>();
                }
                else
                {
                    return tempSteps;
                }
            }
        }


        public static GauntletOpponentsPanel primary { get { return UIMgr.Instance.FindPanel<GauntletOpponentsPanel>(); } }


        /// <summary>
        /// The panel is looked up afresh on each read, so the list reflects the cards present at
        /// that moment.
        /// </summary>
        public static List<GameObject> objs_opponentCards { get { return Q.driver.FindAllIn(primary, By.Name, "gauntlet_opponent", true); } }
        public static GameObject GetButtonFromOpponentCard(GameObject opponentCard) { return Q.driver.FindIn(opponentCard, By.Name, "engage_btn"); }
    }
}
