/*
 * Gives tests the dispute resolution popup's title text and continue button, both read from the
 * panel that UIMgr finds on each access. steps attaches this component to
 * AutomationMaster.StaticSelf on first use.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using NorreTra;

namespace TrilleonAutomation
{
    public class DisputeResolutionPopupTestObject : MonoBehaviour
    {
        public static DisputeResolutionPopupTestObject steps
        {
            get
            {
                DisputeResolutionPopupTestObject behaviorObj = AutomationMaster.StaticSelf.GetComponent<DisputeResolutionPopupTestObject>();

                if (behaviorObj == null)
                {
                    return AutomationMaster.StaticSelf.AddComponent<DisputeResolutionPopupTestObject>();
                }

                return behaviorObj;
            }
        }

        public static DisputeResolutionPopup primary
        {
            get { return UIMgr.Instance.FindPanel<DisputeResolutionPopup>(); }
        }

        public static TextMeshProUGUI gui_title
        {
            get { return primary.titleTxt; }
        }

        public static Button button_continue
        {
            get { return primary.continueBtn; }
        }
    }
}
