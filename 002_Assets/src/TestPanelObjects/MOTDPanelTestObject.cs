/*
 * Gives tests the message-of-the-day panel, typed as the base UIPanel, and a shared component
 * instance.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TrilleonAutomation
{
	public class MOTDPanelTestObject : MonoBehaviour
	{
		/// <summary>
		/// Adds the component to AutomationMaster.StaticSelf only when none is there yet.
		/// </summary>
		public static MOTDPanelTestObject steps
		{
			get
			{
				MOTDPanelTestObject motdpanelTestObject = AutomationMaster.StaticSelf.GetComponent<MOTDPanelTestObject>();
				return (!(motdpanelTestObject == null)) ? motdpanelTestObject : AutomationMaster.StaticSelf.AddComponent<MOTDPanelTestObject>();
			}
		}

		public static UIPanel primary
		{
			get
			{
				return UIMgr.Instance.FindPanel<MOTDPanel>();
			}
		}
	}
}
