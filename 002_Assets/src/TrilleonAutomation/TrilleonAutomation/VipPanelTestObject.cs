/*
 * Gives tests the VIP panel found through UIMgr, typed as the UIPanel base. steps returns this
 * component from AutomationMaster.StaticSelf, adding one when none exists.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TrilleonAutomation
{
    public class VipPanelTestObject : MonoBehaviour
    {
        public static VipPanelTestObject steps
        {
            get
            {
                var self = AutomationMaster.StaticSelf.GetComponent<VipPanelTestObject>();
                if (self == null)
                {
                    return AutomationMaster.StaticSelf.AddComponent<VipPanelTestObject>();
                }
                else
                {
                    return self;
                }
            }
        }

        public static UIPanel primary
        {
            get
            {
                return UIMgr.Instance.FindPanel<VipPanel>();
            }
        }
    }
}
