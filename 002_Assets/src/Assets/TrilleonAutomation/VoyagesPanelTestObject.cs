using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace TrilleonAutomation
{
    /// <summary>
    /// Lookups for the voyage screen. GameObject.Find sees only active objects, so each path
    /// resolves only while that part is shown.
    /// </summary>
    public class VoyagesPanelTestObject : MonoBehaviour
    {
        public static bool CheckVoyageLogForCrewImages() //log the names of all children within "mask/crew_root"
        {
            GameObject crewRoot = GameObject.Find("mask/crew_root");
            List<GameObject> CheckForCrewImages = new List<GameObject>(); //empty local list

            CheckForCrewImages.Clear();

            // The list includes crewRoot itself, and by default skips inactive children.
            Transform[] allObjects = crewRoot.GetComponentsInChildren<Transform>();

            foreach (Transform obj in allObjects)
                Debug.Log(obj.name);

            return false;
        }

        public static bool CheckVoyageCrewSelectionImage(GameObject gridSlot)
        {
            return false;
        }

        public static bool VoyageTutorialPresent() //the tutorial contents suggests a 123 tutorial is present
        {
            // The tutorial counts as present when this speech panel path resolves.
            if (Q.help.ConfirmObjectPresence("tutorial_tooltip_panel/root/character_text_container/panel_content") == true)
            {
                return true;
            }
            return false;
        }
        public static GameObject VoyageCrewToSelect() //get the object to use when selecting a crew for voyage
        {
            GameObject crewList = GameObject.Find("crew_grid_list");
            // The crew to pick is the first child, index 0, of crew_grid_list.
            return Q.help.ReturnChildByIndex(0, crewList);
        }

        public static GameObject VoyageOneTwoThreePanel() //get object for 123TutorialPanel
        {
            GameObject obj = GameObject.Find("123TutorialPanel");
            return obj;
        }

        public static GameObject VoyageOneTwoThreeButton() //get object for 123TutorialPanel Button
        {
            GameObject obj = GameObject.Find("123TutorialPanel/Container/OKButton");
            return obj;
        }

        public static GameObject VoyageOneTwoThreeQSpeechPanel() //get Q-Speech CharacterPanel object from View
        {
            GameObject obj = GameObject.Find("tutorial_tooltip_panel/root/character_text_container/panel_content");
            return obj;
        }

        public static bool VoyageCrewToSelectImageMissing() //check whether the first crew slot shows the gray empty image
        {
            GameObject crewList = GameObject.Find("crew_grid_list");
            GameObject obj = Q.help.ReturnChildByIndex(0, crewList);
            // True when the first crew slot has a child whose image is named "empty".
            return Q.help.CheckForChildWithImageName("empty", obj);
        }

        public static GameObject VoyageCrewAssignmentSlot(int slot) //get the crew assignment slot object at the given index
        {
            // Find by the bare name "root" takes the first active object so named; the slot index
            // counts among that object's children.
            GameObject gameRoot = GameObject.Find("root");
            GameObject childList = Q.help.ReturnChildByIndex(slot, gameRoot);
            return childList;
        }
    }
}
