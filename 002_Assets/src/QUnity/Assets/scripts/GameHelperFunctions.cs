/*
 * Helpers for UI test automation that drive the game through the Q.driver, Q.game and Q.assert
 * services. Coroutines dismiss popups, close panels, click through dialogues, check crew and items
 * after a purchase, and run a ship battle from crew selection through abilities. Synchronous
 * helpers walk a parent's active Transform hierarchy to pick children by index, name or sprite
 * name. Two of them climb from a matched image to its card and return that card's crew_card_btn.
 * The coroutines must be run through StartCoroutine, and most expect a certain screen to be
 * showing already, such as the main menu, the mission map or the battle start screen.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace TrilleonAutomation
{
    /// <summary>
    /// Uses StartCoroutine and GetComponent&lt;MemoryTracker&gt;, so it has to sit on a GameObject
    /// that also carries a MemoryTracker, or the ship battle launch fails at its first step.
    /// </summary>
    public class GameHelperFunctions : HelperFunctions
    {
        // PRIVATE

        private const int DEFAULT_BATTLE_LOOP_MAX = 10;
        private const float DEFAULT_INTERLOOP_WAIT = 1f;
        /// <summary>
        /// Seconds allowed for the ship battle panels to appear. It is also the limit for the
        /// action-button polling counter in ShipBattleActivateAbilities.
        /// </summary>
        private const float DEFAULT_BATTLE_START_WAIT = 30f;


        // PUBLIC

        public GameHelperFunctions()
        {

        }

        public IEnumerator DismissOpenPopups()
        {
            // Only back buttons that are active, visible and interactable right now are kept, so
            // hidden copies in closed panels are not clicked.
            var activeEscapeButtons = 
                Q.driver
                    .FindAll(By.Name, "BackButton", true)
                    .FindAll(x => Q.driver.IsActiveVisibleAndInteractable(x));

            for (int i = 0; i < activeEscapeButtons.Count; i++)
            {
                // Buttons are clicked in the order FindAll returned them, and each click finishes
                // before the next starts.
                yield return StartCoroutine(Q.driver.TryClick(activeEscapeButtons[i], 1));
            }

            // Tap through any paged popups
            if (Q.driver.IsActiveVisibleAndInteractable(ConfirmationPopupPanelTestObject.primary))
            {
                // A paged confirmation popup is advanced by trying the small confirm button and
                // then the big one. TryClick is used so that a missing button does not stop the
                // sequence.
                yield return StartCoroutine(Q.driver.TryClick(ConfirmationPopupPanelTestObject.button_small_confirm, 1));
                yield return StartCoroutine(Q.driver.TryClick(ConfirmationPopupPanelTestObject.button_big_confirm, 1));
            }
        }

        public GameObject ReturnChildByIndex(int index, GameObject parent)
        {
            // The inactive check only logs a message; the method still carries on with the same
            // parent.
            if (!parent.activeInHierarchy)
            {
                Debug.Log("returnChildByIndex was fed a null parent");
            }

            List<GameObject> list = new List<GameObject>();

            list.Clear();
            // GetComponentsInChildren<Transform>() skips inactive objects and includes the parent
            // itself, so only active children can be picked.
            Transform[] listOfChildTransforms = parent.GetComponentsInChildren<Transform>();
            foreach (Transform child in listOfChildTransforms)
            {
                // A child is chosen by comparing its parent's name with parent.name. A deeper
                // descendant whose own parent has the same name is therefore also included.
                if (child.gameObject.transform.parent.name == parent.name)
                {
                    list.Add(child.gameObject);
                }
            }

            // The index counts matches in hierarchy order. An index at or past the match count
            // makes List throw ArgumentOutOfRangeException.
            return list[index];
        }

        public int ReturnActiveChildCount(GameObject parent)
        {
            if (!parent.activeInHierarchy)
            {
                Debug.Log("ReturnActiveChildCount was fed a null or inactive parent");
            }

            List<GameObject> list = new List<GameObject>();

            list.Clear();
            // The search is the same as in ReturnChildByIndex, so inactive children are not
            // counted. For a parent with three children where one is disabled, the result is 2.
            Transform[] listOfChildTransforms = parent.GetComponentsInChildren<Transform>();
            foreach (Transform child in listOfChildTransforms)
            {
                if (child.gameObject.transform.parent.name == parent.name)
                {
                    list.Add(child.gameObject);
                }
            }

            return list.Count;
        }

        public GameObject ReturnChildByName(string childName, GameObject parent)
        {
            if (!parent.activeInHierarchy)
            {
                Debug.Log("ReturnChildByName was fed a null parent");
            }

            List<GameObject> list = new List<GameObject>();

            list.Clear();

            Transform[] listOfChildTransforms = parent.GetComponentsInChildren<Transform>();

            // This searches the whole active subtree, not just direct children, and returns the
            // first object named childName in hierarchy order. The unused list is never filled.
            foreach (Transform child in listOfChildTransforms)
            {
                if (child.gameObject.name == childName)
                {
                    return child.gameObject;
                }
            }

            return null;
        }

        public GameObject FindChildWithImageName(string imageName, GameObject parentObject)
        {
            GameObject cardRewardEventObject;
            GameObject startNodeButton3;
            GameObject testObjectReward = null;

            Debug.Log("search for an image with a name containing the string: " + imageName + " that is a child of parent: " + parentObject);
            List<GameObject> list = new List<GameObject>();

            list.Clear();
            Transform[] listOfChildTransforms = parentObject.GetComponentsInChildren<Transform>();
            foreach (Transform child in listOfChildTransforms)
            {
                // A child qualifies when it has an Image with a sprite whose name contains
                // imageName. Four structural object names and the listed sprite names are skipped.
                if ((child.GetComponent<Image>()) && ( child.gameObject.name != "portrait_mask" && child.gameObject.name != "crew_card_btn" && child.gameObject.name != "dismiss_bg" && child.gameObject.name != "info_group")
                    && child.gameObject.GetComponent<Image>().sprite != null && child.gameObject.GetComponent<Image>().sprite.name.Contains(imageName)
                    && !child.gameObject.GetComponent<Image>().sprite.name.Contains("cm_picardcaptain_sm")
                    && !child.gameObject.GetComponent<Image>().sprite.name.Contains("cm_datas1_sm")
                    && !child.gameObject.GetComponent<Image>().sprite.name.Contains("cm_dsc_saru_lieutenant_sm")
                    && !child.gameObject.GetComponent<Image>().sprite.name.Contains("cm_crusherwithlabcoat_sm")
                    && !child.gameObject.GetComponent<Image>().sprite.name.Contains("cm_sulu_sm"))
                {
                    Debug.Log("Found an image with a matching name: " + child.gameObject.GetComponent<Image>().sprite.name + " on object " + child.name);
                    // Each later match overwrites the earlier one, so the last matching image in
                    // hierarchy order wins.
                    testObjectReward = child.gameObject;
                }
            }

            if (testObjectReward == null)
            {
                return null;
            }

            // The card root is taken as the grandparent of the matched image. The method then
            // returns the card's crew_card_btn descendant, or null if the card has none.
            cardRewardEventObject = testObjectReward.transform.parent.transform.parent.gameObject;
            startNodeButton3 = ReturnChildByName("crew_card_btn", cardRewardEventObject);
            return startNodeButton3;
        }

        public bool CheckForChildWithImageName(string imageName, GameObject parentObject)
        {
            Debug.Log("search for an image with a name containing the string: " + imageName + " that is a child of parent: " + parentObject);
            List<GameObject> list = new List<GameObject>();

            list.Clear();
            Transform[] listOfChildTransforms = parentObject.GetComponentsInChildren<Transform>();
            foreach (Transform child in listOfChildTransforms)
            {
                // This returns on the first Image whose sprite name contains imageName, with no
                // exclusions. It is therefore looser than FindChildWithImageName.
                if ((child.GetComponent<Image>()) 
                    && (child.gameObject.GetComponent<Image>().sprite != null && child.gameObject.GetComponent<Image>().sprite.name.Contains(imageName)))
                {
                    Debug.Log("Found an image with a matching name: " + child.gameObject.GetComponent<Image>().sprite.name + " on object " + child.name);
                    return true;
                }
            }
            return false;
        }

        public GameObject ReturnChildWithImageName(string imageName, GameObject parentObject)
        {
            Debug.Log("search for an image with a name containing the string: " + imageName + " that is a child of parent: " + parentObject);
            List<GameObject> list = new List<GameObject>();

            list.Clear();
            Transform[] listOfChildTransforms = parentObject.GetComponentsInChildren<Transform>();
            foreach (Transform child in listOfChildTransforms)
            {
                // This uses the same first-match test as CheckForChildWithImageName but returns
                // the matching object itself instead of a bool.
                if ((child.GetComponent<Image>()) 
                    && (child.gameObject.GetComponent<Image>().sprite != null && child.gameObject.GetComponent<Image>().sprite.name.Contains(imageName)))
                {
                    Debug.Log("Found an image with a matching name: " + child.gameObject.GetComponent<Image>().sprite.name + " on object " + child.name);
                    return child.gameObject;
                }
            }
            return null;
        }

        public GameObject FindCrewTestCard()
        {
            GameObject cardRewardEventObject;
            GameObject startNodeButton3;
            GameObject testObjectReward = null;
            // The search is limited to the object named crew_grid_list. If that object cannot be
            // found, the GetComponentsInChildren call below fails.
            GameObject crewGridList = Q.driver.Find(By.Name, "crew_grid_list");

            List<GameObject> list = new List<GameObject>();

            list.Clear();
            Transform[] listOfChildTransforms = crewGridList.GetComponentsInChildren<Transform>();
            foreach (Transform child in listOfChildTransforms)
            {
                // Any sprite name containing "cm" qualifies unless it is in the exclusion list.
                // This list is longer than the one in FindChildWithImageName.
                if ((child.GetComponent<Image>()) && (child.gameObject.name != "portrait_mask" && child.gameObject.name != "crew_card_btn" && child.gameObject.name != "dismiss_bg" && child.gameObject.name != "info_group")
                    && child.gameObject.GetComponent<Image>().sprite != null && child.gameObject.GetComponent<Image>().sprite.name.Contains("cm")
                    && !child.gameObject.GetComponent<Image>().sprite.name.Contains("cm_picardcaptain_sm")
                    && !child.gameObject.GetComponent<Image>().sprite.name.Contains("cm_datas1_sm")
                    && !child.gameObject.GetComponent<Image>().sprite.name.Contains("cm_dsc_saru_lieutenant_sm")
                    && !child.gameObject.GetComponent<Image>().sprite.name.Contains("cm_crusherwithlabcoat_sm")
                    && !child.gameObject.GetComponent<Image>().sprite.name.Contains("cm_sulu_sm")
                    && !child.gameObject.GetComponent<Image>().sprite.name.Contains("cm_seven_of_nine")
                    && !child.gameObject.GetComponent<Image>().sprite.name.Contains("cm_spock_sm"))
                {
                    Debug.Log("Found an image with a unique name " + child.gameObject.GetComponent<Image>().sprite.name + " on object " + child.name);
                    // As in FindChildWithImageName, the last qualifying image wins.
                    testObjectReward = child.gameObject;
                }
            }

            if (testObjectReward == null)
            {
                return null;
            }

            // The grandparent of the image is the card, and its crew_card_btn is what the caller
            // clicks.
            cardRewardEventObject = testObjectReward.transform.parent.transform.parent.gameObject;
            startNodeButton3 = ReturnChildByName("crew_card_btn", cardRewardEventObject);
            return startNodeButton3;
        }

        public bool ConfirmObjectPresence(string target)
        {
            // GameObject.Find returns only active objects and matches by name or hierarchy path.
            // The activeInHierarchy check then confirms the object found is live in the scene.
            var testObject = GameObject.Find(target);

            if (testObject && testObject.activeInHierarchy)
            {
                Debug.Log("ConfirmObjectPresence Object string is " + target + ". Found object name is " + testObject.name + ". It's parent is " + testObject.transform.parent.gameObject.name + ".");
                return true;
            }

            return false;
        }
        /// <summary>
        /// Checks the crew quarters for a list of crew if any crew is passed in.  Also checks for a list of items if they are passed in.  Must be called from a main menu.
        /// </summary>
        /// <returns></returns>
        public IEnumerator VerifyPurchasesOrRewards(List<string> crew = null, List<KeyValuePair<string, int>> items = null)
        {
            //Check for crew in the crew quarters panel
            if (crew != null && crew.Any())
            {
                // The crew HUD button opens the crew details panel. The scroller is then moved so
                // that the crew list is populated before it is read.
                yield return StartCoroutine(Q.driver.Click(HUDTestObject.button_crew, "Select Crew HUD icon."));
                yield return StartCoroutine(Q.game.WaitForPanel(typeof(CrewDetailsPanel), 30));
                yield return StartCoroutine(Q.driver.Scroll(Q.driver.FindIn(CrewDetailsPanelTestObject.primary, By.Name, "crew_scroller"), 4, true));
                //Compile a list of crew in your crew quarters.
                var listOfCrewAvailableInCrewQuarters = CrewDetailsPanelTestObject.crew_all;
                // Each entry keeps only the last path segment of the portrait file, splitting on
                // either slash. For example, "ui/crew/abc_icon" becomes "abc_icon".
                List<string> listOfCrewIconNames = new List<string>();
                for (int i = 0; i < listOfCrewAvailableInCrewQuarters.Count; i++)
                {
                    //Make a list of all the crew that appear in the crew details panel, record them by just their icon name
                    listOfCrewIconNames.Add(listOfCrewAvailableInCrewQuarters[i].portrait.file.Split('\\', '/').Last());
                }
                //For each of the crew assigned to this method, make sure they appear in the listOfCrewAvailableInCrewQuarters
                for (int i = 0; i < crew.Count; i++)
                {
                    // The match is a substring check on the lowercased crew name, so "ABC" passes
                    // if any icon name contains "abc". Soft asserts record each miss and let the
                    // remaining names still be checked.
                    if (!listOfCrewIconNames.FindAll(p => p.Contains(crew[i].ToLower())).Any())
                    {
                        Q.assert.Soft.Fail(string.Format("\"{0}\" crew does not appear in crew quarters after purchase.", crew[i]));
                    }
                }
                //return to previous panel
                yield return StartCoroutine(Q.driver.TryClick(CrewDetailsPanelTestObject.button_close));
            }

            //Check for items in the item inventory
            if (items != null && items.Any())
            {
                //Make sure any items to be rewarded also appear in the item inventory menu.
                yield return StartCoroutine(Q.driver.Click(HUDTestObject.button_menu, "Select Menu HUD icon."));
                // Fixed waits come before each WaitForPanel call, which here allows only 3
                // seconds, so the menu and inventory have time to open.
                yield return StartCoroutine(Q.driver.WaitRealTime(1));
                yield return StartCoroutine(Q.game.WaitForPanel(typeof(MenuPanel), 3));
                yield return StartCoroutine(Q.driver.Click(MenuPanelTestObject.button_equipment, "Select Equipment Menu icon."));
                //wait for the item grid to populate
                yield return StartCoroutine(Q.driver.WaitRealTime(2));
                yield return StartCoroutine(Q.game.WaitForPanel(typeof(ItemsInventoryPanel), 3));
                //Compile a list of items in the item inventory
                var listOfItemsAvailableInInventory = ItemsInventoryPanelTestObject.items_all;
                // Each pair holds the icon file name (last path segment) and that entry's
                // quantity. Several inventory entries may share a matching key.
                List<KeyValuePair<string, int>> listOfItemIconNamesAndQty = new List<KeyValuePair<string, int>>();
                for (int i = 0; i < listOfItemsAvailableInInventory.Count; i++)
                {
                    //Make a list of all items that appear in the item inventory
                    listOfItemIconNamesAndQty.Add(new KeyValuePair<string, int>(listOfItemsAvailableInInventory[i].icon.file.Split('\\', '/').Last(), listOfItemsAvailableInInventory[i].Quantity));
                }
                //For each of the items assigned to this method, make sure they appear in the inventory
                for (int i = 0; i < items.Count; i++)
                {
                    // Entries keyed "atlas_stt_icons" are skipped and never checked.
                    if (items[i].Key == "atlas_stt_icons")
                    {
                        continue;
                    }
                    // Quantities are summed over every inventory icon containing the key. For
                    // example, a request ("abc", 3) against entries abc_1 ×2 and abc_2 ×2 gives 4,
                    // which passes the ≥ 3 check.
                    var foundItemKvPs = listOfItemIconNamesAndQty.FindAll(x => x.Key.Contains(items[i].Key));
                    int numberOfItemsFound = 0;
                    foreach(KeyValuePair <string, int>kvp in foundItemKvPs)
                    {
                        numberOfItemsFound += kvp.Value;
                    }
                    // Both checks are soft, so a missing item and a short count are each reported,
                    // and the loop continues.
                    Q.assert.Soft.IsTrue(foundItemKvPs.Any(), string.Format("\"{0}\" item does not appear in item inventory after purchase.", items[i]));
                    Q.assert.Soft.IsTrue(numberOfItemsFound >= items[i].Value, string.Format("\"{0}\" incorrect number of items appears in inventory after purchase.", items[i]));
                }
                //close panel and return to previous panel
                yield return StartCoroutine(Q.driver.TryClick(ItemsInventoryPanelTestObject.button_close));
            }
        }

        public IEnumerator ClickThroughMissionDialogues()
        {
            // Tooltips are clicked through until the root no longer shows. This loop has no cap,
            // so a tooltip that never closes keeps the coroutine running.
            while (Q.driver.IsActiveVisibleAndInteractable(TutorialToolTipPanelTestObject.obj_root))
            {
                yield return StartCoroutine(Q.driver.TryClick(TutorialToolTipPanelTestObject.button_continue, 0.25f));
            }

            // The mission response panel is handled only if the UI manager reports it as loading
            // or loaded.
            if (UIMgr.Instance.IsPanelLoadingOrLoaded(typeof(MissionResponsePanel)))
            {
                yield return StartCoroutine(Q.game.WaitForPanel(typeof(MissionResponsePanel), 5));

                while (Q.driver.IsActiveVisibleAndInteractable(MissionResponsePanelTestObject.obj_panelContent))
                {
                    // Each pass tries continue and confirm. If option buttons exist, it also picks
                    // one of them at random, so a panel that needs a choice still moves forward.
                    yield return StartCoroutine(Q.driver.TryClick(MissionResponsePanelTestObject.button_continue, 0.1f));
                    yield return StartCoroutine(Q.driver.TryClick(MissionResponsePanelTestObject.button_confirm, 0.1f));

                    // Fallback to click an random option if no confirmation is visible
                    if (MissionResponsePanelTestObject.buttons_options.Any())
                    {
                        yield return StartCoroutine(Q.driver.TryClick(MissionResponsePanelTestObject.buttons_options.Random(), 0.1f));
                    }

                    // Rate limit of 1 sec between clicks, this covers a scenario where a click doesn't result in a state change.
                    yield return StartCoroutine(Q.driver.WaitRealTime(1f)); 
                }
            }

            // The final yield makes this coroutine wait at least one frame even when there was
            // nothing to click.
            yield return null;
        }

        /// <summary>
        /// Closes any HUD panel that can be closed.
        /// </summary>
        /// <returns></returns>
        public IEnumerator CloseAnyOpenHUDPanels()
        {
            // Unlike DismissOpenPopups, which passes true, this call passes false to FindAll. The
            // results are then filtered to visible, interactable buttons before clicking.
            var commonCloseButtons = Q.driver.FindAll(By.Name, "btn_close", false);

            if (commonCloseButtons.Any())
            {
                commonCloseButtons = commonCloseButtons.FindAll(a => Q.driver.IsActiveVisibleAndInteractable(a));

                for (int i = 0; i < commonCloseButtons.Count; i++)
                {
                    yield return StartCoroutine(Q.driver.TryClick(commonCloseButtons[i], 1));
                }
            }

            yield return null;
        }

        /// <summary>
        /// Assumes ship battle eligibility. This method will launch the ship battle panel and engage if there isn't already a battle in progress.  Must be called from the mission map.
        /// </summary>
        /// <returns></returns>
        public IEnumerator LaunchShipBattle()
        {
            // The single value 99 tells _LaunchShipBattle to choose random crew for every open
            // slot.
            yield return StartCoroutine(_LaunchShipBattle(new int[] { 99 }));
        }

        /// <summary>
        /// Assumes ship battle eligibility. This method will launch the ship battle panel and engage if there isn't already a battle in progress.  Must be called from the mission map.
        /// </summary>
        /// <param name="selectSlots">Array of ints, each one represents which crew member button to click. Example "0, 5, 3, 1" A first value of 99 will select random crew members.</param>
        /// <returns></returns>
        public IEnumerator LaunchShipBattle(params int[] selectSlots)
        {
            // Each value indexes buttons_crewChoice for the open action slot at the same position.
            // It must hold at least one entry per open slot unless the first value is 99.
            yield return StartCoroutine(_LaunchShipBattle(selectSlots));
        }

        private IEnumerator _LaunchShipBattle(params int[] selectSlots)
        {
            // The two TrackMemory calls bracket crew selection. The engage click comes after the
            // second one.
            yield return StartCoroutine(GetComponent<MemoryTracker>().TrackMemory("SHIP BATTLE BEGIN"));

            // The battle start panel gets up to DEFAULT_BATTLE_START_WAIT (30) seconds to load.
            yield return StartCoroutine(Q.game.WaitForPanel(typeof(ShipBattleStartPanel), DEFAULT_BATTLE_START_WAIT));

            // This records the crew picked in random mode, so the same button is not offered again
            // for a later slot.
            List<Button> selectedCrew = new List<Button>();

            // A slot is kept when it is active and its stat display is not showing. Only those
            // slots are filled.
            var actionSlots = 
                ShipBattleStartPanelTestObject.primary
                    .battleStations.actionSlots.ToList()
                    .FindAll(x => x.gameObject.activeInHierarchy)
                    .FindAll(x => !x.actionDisplay.stat.gameObject.activeInHierarchy);

            for (int i = 0; i < actionSlots.Count; i++)
            {
                // after selecting crew to battle - The game can throw a lot an InvalidOperationException during panel transition.
                yield return StartCoroutine(Q.driver.WaitRealTime(.5f));

                // Each slot is pressed with a one-second hold and then clicked, with a 20-second
                // wait for the button. Together these open the crew choice list.
                yield return StartCoroutine(Q.driver.ClickAndHold(actionSlots[i].button, 1, "Requested object could not be found", 20f));
                yield return StartCoroutine(Q.driver.Click(actionSlots[i].button, "Requested object could not be found", 20f));

                /// A.K.A. if you didn't pass anything in, just grab random crew members from your roster
                if (selectSlots[0] == 99)
                {
                    // The candidates are worked out against selectedCrew, and one of them is
                    // picked with Q.help.RandomIndex.
                    var listRemaining = ShipBattleStartPanelTestObject.buttons_crewChoice.GetUniqueObjectsBetween(selectedCrew);
                    var selected = listRemaining[Q.help.RandomIndex(listRemaining.Count - 1)];

                    selectedCrew.Add(selected);

                    yield return StartCoroutine(Q.driver.Click(selected, "Requested object could not be found", 20f));
                }
                else
                {
                    // In explicit mode, slot i takes crew choice button selectSlots[i]. For
                    // example, with selectSlots {0, 5} and two open slots, the first slot gets
                    // button 0 and the second gets button 5.
                    yield return StartCoroutine(Q.driver.Click(ShipBattleStartPanelTestObject.buttons_crewChoice[selectSlots[i]], "Requested object could not be found", 20f));
                }

                // after selecting crew to battle - The game can throw a lot an InvalidOperationException during panel transition.
                yield return StartCoroutine(Q.driver.WaitRealTime(.5f));

                // Closing the crew choice list returns control to the battle stations, so the next
                // slot can be pressed.
                yield return StartCoroutine(Q.driver.Click(ShipBattleStartPanelTestObject.button_closeCrewChoice, "Requested object could not be found", 20f));
            }

            yield return StartCoroutine(GetComponent<MemoryTracker>().TrackMemory("SHIP BATTLE END"));

            // Engage is clicked only after every open slot has been handled.
            yield return StartCoroutine(Q.driver.Click(ShipBattleStartPanelTestObject.button_engage, "Requested object could not be found", 20f));
        }

        /// <summary>
        /// Must be tested during a ship battle.  This method will activate all crew character abilities during a battle until the battle result screen appears.
        /// MUST BE TRIGGERED FROM THE BATTLE START SCREEN
        /// </summary>
        /// <returns></returns>
        public IEnumerator ShipBattleActivateAbilities()
        {
            // The fixed ten-second wait runs before the WaitForPanel call, which then allows up to
            // 30 seconds.
            yield return StartCoroutine(Q.driver.WaitRealTime(10f));

            yield return StartCoroutine(Q.game.WaitForPanel(typeof(ShipBattlePanel), DEFAULT_BATTLE_START_WAIT));
            var actions = ShipBattlePanelTestObject.buttons_action;
            int timeout = 0;

            // Each pass waits one second but adds 2 to the counter. The counter passes 30 after 16
            // passes, about 16 seconds, and then Q.assert.Fail is called.
            while (!actions.Any())
            {
                yield return StartCoroutine(Q.driver.WaitRealTime(1f));
                actions = ShipBattlePanelTestObject.buttons_action;
                timeout += 2;
                if (timeout > DEFAULT_BATTLE_START_WAIT)
                {
                    Q.assert.Fail("Battle station action buttons did not appear in ship battle");
                }
            }

            // This runs 10 rounds. Each round walks the action buttons from last to first and then
            // waits one second.
            for (int battle = DEFAULT_BATTLE_LOOP_MAX; battle > 0; battle--)
            {
                for (int actionSlot = actions.Count; actionSlot > 0; actionSlot--)
                {
                    // Once the rewards continue button is active, the inner loop stops. The outer
                    // loop still runs its remaining rounds, each with its one-second wait.
                    if (RewardsPanelTestObject.primary != null && RewardsPanelTestObject.button_continue.gameObject.activeInHierarchy)
                    {
                        break;
                    }

                    // The index is actionSlot - 1 because the counter runs from actions.Count down
                    // to 1.
                    if (actions[actionSlot - 1].gameObject.activeInHierarchy)
                    {
                        // Tap once for immediate actions
                        yield return StartCoroutine(Q.driver.TryClick(actions[actionSlot - 1], 1f));

                        // Tap and hold for requirement charge actions
                        yield return StartCoroutine(Q.driver.TryClickAndHold(actions[actionSlot - 1], 0.25f, 1f));
                    }
                }

                yield return StartCoroutine(Q.driver.WaitRealTime(1f));
            }

            yield return null;
        }

        /// <summary>
        /// Checks for a children icon/tag with name "lock", returns true if parent is active.
        /// </summary>
        /// <returns></returns>
        public bool IsFeatureLocked(GameObject obj)
        {
            // The search covers the object's children for something named "lock", passing true as
            // the extra flag.
            var lockObj = Q.driver.FindIn(obj.GetChildren(), By.Name, "lock", true);

            if (lockObj != null)
            {
                // The feature counts as locked when the lock's parent is active, visible and
                // interactable, not the lock object itself.
                return Q.driver.IsActiveVisibleAndInteractable(lockObj.transform.parent.gameObject);
            }

            return false;
        }
        /// <summary>
        /// This overload passes the button's GameObject to the GameObject overload.
        /// </summary>
        public bool IsFeatureLocked(Button obj)
        {
            return IsFeatureLocked(obj.gameObject);
        }

        public void ScrollToIndex(VirtualList.AbstractVirtualList scrollableList, GameObject scrollbar, int itemToFocusOn)
        {
            // The scrollbar object must carry a ScrollRect, because its content is what gets
            // moved.
            var scrollComponent = scrollbar.GetComponent<ScrollRect>();

            // The content position is set directly to the list's centred position for the item,
            // with no animation or wait.
            scrollComponent.content.anchoredPosition = scrollableList.GetCenteredScrollPosition(itemToFocusOn);
        }

        public IEnumerator GrantUpgradedCrewWithWideTraitCoverage(string crewSymbol, int stars = 1, int level = 100)
        {
            // This passes level before stars to GetCrew, the reverse of this method's parameter
            // order. The defaults are level 100 and 1 star.
            yield return StartCoroutine(Q.game.commands.GetCrew(crewSymbol, level, stars));
        }
    }

    /// <summary>
    /// A plain data holder pairing a card object with an index and a list of Skill–int pairs.
    /// Nothing shown here reads or writes it.
    /// </summary>
    class CrewCardConflictPanel
    {
        public GameObject card;
        public int index { get; set; }
        public List<KeyValuePair<Skill, int>> skills { get; set; }
    }
}
