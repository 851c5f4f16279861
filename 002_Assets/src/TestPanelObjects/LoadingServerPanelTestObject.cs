/*
 * Lets tests look for the loading-server indicator without an error when the panel is absent.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TrilleonAutomation
{
	public class LoadingServerPanelTestObject : MonoBehaviour
	{
		public static LoadingServerPanelTestObject steps
		{
			get
			{
				LoadingServerPanelTestObject loadingServerPanelTestObject = AutomationMaster.StaticSelf.GetComponent<LoadingServerPanelTestObject>();
				return (!(loadingServerPanelTestObject == null)) ? loadingServerPanelTestObject : AutomationMaster.StaticSelf.AddComponent<LoadingServerPanelTestObject>();
			}
		}

		public static LoadingServerPanel primary
		{
			get
			{
				return UIMgr.Instance.FindPanel<LoadingServerPanel>();
			}
		}

		public static GameObject obj_loadingServer
		{
			get
			{
				// Returns null when FindPanel finds no LoadingServerPanel, so a test can poll this
				// while the panel appears and disappears; primary is looked up twice, once for the
				// check and once for the read.
				return (!(LoadingServerPanelTestObject.primary != null)) ? null : LoadingServerPanelTestObject.primary.loadingServerItem.gameObject;
			}
		}
	}
}
