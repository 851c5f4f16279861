/*
 * Provides the shared steps accessor and an events intro panel lookup typed as UIPanel, for tests
 * that need only the panel or its base members.
 */
using NorreTra;
using UnityEngine;

namespace TrilleonAutomation
{
    public class EventsIntroPanelTestObject : MonoBehaviour
    {
        public static EventsIntroPanelTestObject steps
        {
            get
            {
                EventsIntroPanelTestObject behaviorObj = AutomationMaster.StaticSelf.GetComponent<EventsIntroPanelTestObject>();

                if (behaviorObj == null)
                {
                    return AutomationMaster.StaticSelf.AddComponent<EventsIntroPanelTestObject>();
                }

                return behaviorObj;
            }
        }

        public static UIPanel primary
        {
            get { return UIMgr.Instance.FindPanel<EventsIntroPanel>(); }
        }
    }
}
