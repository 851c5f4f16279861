/*
 * Gives tests a handle on the friends panel: steps reuses or attaches this component on the
 * automation master object, and primary asks UIMgr for the live FriendPanel on each access.
 */
using UnityEngine;
using TrilleonAutomation;

namespace TrilleonAutomation
{
    public class FriendPanelTestObject : MonoBehaviour
    {
        public static FriendPanelTestObject steps
        {
            get
            {
                FriendPanelTestObject tempSteps = AutomationMaster.StaticSelf.GetComponent<FriendPanelTestObject>();
                if (tempSteps == null)
                {
                    return AutomationMaster.StaticSelf.AddComponent<FriendPanelTestObject>();
                }
                else
                {
                    return tempSteps;
                }
            }
        }

        public static FriendPanel primary { get { return UIMgr.Instance.FindPanel<FriendPanel>(); } }


    }
}
