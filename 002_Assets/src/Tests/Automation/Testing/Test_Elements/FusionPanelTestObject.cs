/*
 * Gives tests a handle on the fusion panel, with steps reusing or attaching this component on the
 * automation master and primary looking the panel up through UIMgr on every read.
 */
using UnityEngine;
using TrilleonAutomation;

namespace TrilleonAutomation
{
    public class FusionPanelTestObject : MonoBehaviour
    {
        public static FusionPanelTestObject steps
        {
            get
            {
                FusionPanelTestObject tempSteps = AutomationMaster.StaticSelf.GetComponent<FusionPanelTestObject>();
                if (tempSteps == null)
                {
                    return AutomationMaster.StaticSelf.AddComponent<FusionPanelTestObject>();
                }
                else
                {
                    return tempSteps;
                }
            }
        }


        /// <summary>
        /// Returned as the base UIPanel type, so FusionPanel-specific members need a cast.
        /// </summary>
        public static UIPanel primary { get { return UIMgr.Instance.FindPanel<FusionPanel>(); } }


    }
}
