/*
 * Finds the consumable store panel's purchase buttons by walking named child objects under the
 * panel, so each property searches the hierarchy again on every read. Boost tiers are told apart
 * by container and position: "crew_secondary" serves the basic properties, the last "crew_primary"
 * the standard ones and the first "crew_primary" the premium ones. Within a container,
 * "primary_button" backs the single properties and "secondary_button" the ten properties.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using NorreTra;

namespace TrilleonAutomation
{
    public class ConsumableStoreTestObject : MonoBehaviour
    {
        public static ConsumableStoreTestObject steps
        {
            get
            {
                ConsumableStoreTestObject behaviorObj = AutomationMaster.StaticSelf.GetComponent<ConsumableStoreTestObject>();

                if (behaviorObj == null)
                {
                    return AutomationMaster.StaticSelf.AddComponent<ConsumableStoreTestObject>();
                }

                return behaviorObj;
            }
        }

        public static UIPanel primary
        {
            get { return UIMgr.Instance.FindPanel<ConsumableStorePanel>(); }
        }

        /// <summary>
        /// Uses two nested lookups: first the "supply_kit_1" container, then its "buy_button"
        /// child.
        /// </summary>
        public static GameObject button_buy_supplyKit
        {
            get { return Q.driver.FindIn(Q.driver.FindIn(primary, By.Name, "supply_kit_1", true), By.Name, "buy_button", true); }
        }

        public static GameObject button_buy_boosts_basic_single
        {
            get { return Q.driver.FindIn(Q.driver.FindAllIn(primary, By.Name, "crew_secondary", true), By.Name, "primary_button", true); }
        }

        public static GameObject button_buy_boosts_basic_ten
        {
            get { return Q.driver.FindIn(Q.driver.FindAllIn(primary, By.Name, "crew_secondary", true), By.Name, "secondary_button", true); }
        }

        /// <summary>
        /// .Last() throws when no "crew_primary" object exists; premium uses .First(), so with
        /// exactly one such object standard and premium resolve to the same container.
        /// </summary>
        public static GameObject button_buy_boosts_standard_single
        {
            get { return Q.driver.FindIn(Q.driver.FindAllIn(primary, By.Name, "crew_primary", true).Last(), By.Name, "primary_button", true); }
        }

        public static GameObject button_buy_boosts_standard_ten
        {
            get { return Q.driver.FindIn(Q.driver.FindAllIn(primary, By.Name, "crew_primary", true).Last(), By.Name, "secondary_button", true); }
        }

        public static GameObject button_buy_boosts_premium_single
        {
            get { return Q.driver.FindIn(Q.driver.FindAllIn(primary, By.Name, "crew_primary", true).First(), By.Name, "primary_button", true); }
        }

        public static GameObject button_buy_boosts_premium_ten
        {
            get { return Q.driver.FindIn(Q.driver.FindAllIn(primary, By.Name, "crew_primary", true).First(), By.Name, "secondary_button", true); }
        }

        /// <summary>
        /// primary is typed as UIPanel, so EscapeButton comes from the base panel type.
        /// </summary>
        public static Button button_close
        {
            get { return primary.EscapeButton; }
        }
    }
}
