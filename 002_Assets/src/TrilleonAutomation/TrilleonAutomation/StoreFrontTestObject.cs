/*
 * Exposes the store panel's buttons and labels to tests as static properties, each resolved again
 * on every access. Most getters start from primary, the StoreFront panel found through UIMgr, and
 * either return its named fields or search its children by name. The premium crew buttons instead
 * start from a scene object named store_layout_root and find their card through a child image
 * name. The label getters call the button getters, so a button that cannot be found gives them
 * nothing to search. steps returns this component from AutomationMaster.StaticSelf, adding one if
 * none is attached.
 */
using UnityEngine;
using UnityEngine.UI;
using TalreRia;
using System.Collections.Generic;
using System.Linq;

namespace TrilleonAutomation
{
    public class StoreFrontTestObject : MonoBehaviour
    {
        private GameObject _button_buy_free_tutorial = null;

        /// <summary>
        /// Returns the component already on AutomationMaster.StaticSelf, or adds one there on first
        /// access.
        /// </summary>
        public static StoreFrontTestObject steps
        {
            get
            {
                var self = AutomationMaster.StaticSelf.GetComponent<StoreFrontTestObject>();
                if (self == null)
                {
                    return AutomationMaster.StaticSelf.AddComponent<StoreFrontTestObject>();
                }
                else
                {
                    return self;
                }
            }
        }

        /// <summary>
        /// Looked up through UIMgr on each access, so it reflects whichever StoreFront instance
        /// currently exists.
        /// </summary>
        public static StoreFront primary
        {
            get
            {
                return UIMgr.Instance.FindPanel<StoreFront>();
            }
        }

        public static GameObject button_buy_free_tutorial
        {
            get
            {
                List<GameObject> candidateBuyFreeButtons = new List<GameObject>();
                // Starts from every child of the panel named primary_button; the loop keeps only
                // the active ones whose label reads "Free".
                List<GameObject> candidateBuyButtons = AutomationExtensions.GetChildren(primary.gameObject).FindAll(x => x.name == "primary_button");

                for (int iter = 0; iter < candidateBuyButtons.Count; iter++)
                {
                    if (candidateBuyButtons[iter].activeInHierarchy)
                    {
                        List<GameObject> buyButtonChildObjects = AutomationExtensions.GetChildren(candidateBuyButtons[iter]);

                        // Objects without a TextMeshPro component are filtered out first, so the
                        // text comparison only runs on objects that have one. The match is exact,
                        // so "Free" with other characters does not count.
                        if (buyButtonChildObjects.FindAll(x => x.GetComponent<TMPro.TextMeshProUGUI>() != null).FindAll(y => y.GetComponent<TMPro.TextMeshProUGUI>().text == "Free").Any())
                        {
                            candidateBuyFreeButtons.Add(candidateBuyButtons[iter]);
                        }
                    }
                }

                // First() throws InvalidOperationException when no active button reads "Free".
                return candidateBuyFreeButtons.First();
            }
        }

        public static Button button_honorHall
        {
            get
            {
                return primary.honorBtn;
            }
        }

        public static Button button_boostsAndKitsStore
        {
            get
            {
                return primary.consumableBtn;
            }
        }

		public static GameObject button_buy_crew_standard_single
		{
			get
			{
				// Looks for primary_button inside the objects named crew_secondary under the store
				// layout; the ten-pull getter below searches the same containers for
				// secondary_button.
				return Q.driver.FindIn(Q.driver.FindAllIn(primary.storeLayout, By.Name, "crew_secondary", true), By.Name, "primary_button", true);
			} 
		}

        public static TMPro.TextMeshProUGUI gui_buy_crew_standard_single
        {
            get
            {
                // Returns null when no notification_txt is found under the button or that object
                // has no TextMeshPro component.
                GameObject gui_object = Q.driver.FindIn(button_buy_crew_standard_single, By.Name, "notification_txt", true);
                if (gui_object != null && gui_object.GetComponent<TMPro.TextMeshProUGUI>() != null)
                {
                    return gui_object.GetComponent<TMPro.TextMeshProUGUI>();
                }
                return null;
            }
        }

		public static GameObject button_buy_crew_standard_ten
		{
			get
			{
				return Q.driver.FindIn(Q.driver.FindAllIn(primary.storeLayout, By.Name, "crew_secondary", true), By.Name, "secondary_button", true);
			} 
		}

        public static TMPro.TextMeshProUGUI gui_buy_crew_standard_ten
        {
            get
            {
                GameObject gui_object = Q.driver.FindIn(button_buy_crew_standard_ten, By.Name, "notification_txt", true);
                if (gui_object != null && gui_object.GetComponent<TMPro.TextMeshProUGUI>() != null)
                {
                    return gui_object.GetComponent<TMPro.TextMeshProUGUI>();
                }
                return null;
            }
        }

		public static GameObject button_buy_crew_premium_single
		{
			get
			{
				var storelayout = GameObject.Find("store_layout_root");
				// The crew_premium_1x2 image identifies the premium card, and its parent is the
				// object searched for the buy buttons.
				var imageObj = Q.help.ReturnChildWithImageName("crew_premium_1x2", storelayout);
				var parent = imageObj.transform.parent.gameObject;
				var obj = Q.driver.FindIn(parent, By.Name, "primary_button", false);

				return obj;
			} 
		}

        public static TMPro.TextMeshProUGUI gui_free_buy_crew_premium_single
        {
            get
            {
                GameObject gui_object = Q.driver.FindIn(button_buy_crew_premium_single, By.Name, "notification_txt", true);
                if (gui_object != null && gui_object.GetComponent<TMPro.TextMeshProUGUI>() != null)
                {
                    return gui_object.GetComponent<TMPro.TextMeshProUGUI>();
                }
                return null;
            }
        }

		public static GameObject button_buy_crew_premium_ten
		{
			get
			{
				var storelayout = GameObject.Find("store_layout_root");
				var imageObj = Q.help.ReturnChildWithImageName("crew_premium_1x2", storelayout);
				// Same card lookup as the single purchase, but this returns the secondary_button.
				var parent = imageObj.transform.parent.gameObject;
				var obj = Q.driver.FindIn(parent, By.Name, "secondary_button", false);

				return obj;
			} 
		}

        public static GameObject button_open_dabo
        {
            get
            {
                // Searches the store layout for a child named spin_button.
                return Q.driver.FindIn(primary.storeLayout, By.Name, "spin_button", true);
            }
        }

        /// <summary>
        /// Flattens the storeButtons of every allowed prefab in the store layout into one list, in
        /// prefab order.
        /// </summary>
        private static List<StoreContentPrefab.StoreButton> buttons_store_normalPacks
        {
            get
            {
                List<StoreContentPrefab.StoreButton> _tempButtonList = new List<StoreContentPrefab.StoreButton>();

                for (int iter = 0; iter < primary.storeLayout.allowedPrefabs.Length; iter++)
                {
                    _tempButtonList.AddRange(primary.storeLayout.allowedPrefabs[iter].storeButtons);
                }

                return _tempButtonList;
            }
        }

        public static Button button_close
        {
            get
            {
                // The store's close control is the panel's EscapeButton.
                return primary.EscapeButton;
            }
        }
    }
}
