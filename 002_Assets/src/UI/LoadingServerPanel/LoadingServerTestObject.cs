/*
 * Gives tests access to the loading-server panel: steps makes sure this component sits once on the
 * automation master object, primary fetches the panel from UIMgr on each read, and
 * obj_loadingServer finds its contents by name.
 */
using UnityEngine;

namespace TrilleonAutomation
{
	public class LoadingServerTestObject : MonoBehaviour
	{
		#region GETTERS
		public static LoadingServerTestObject steps
		{
			get
			{
				LoadingServerTestObject _result = AutomationMaster.StaticSelf.GetComponent<LoadingServerTestObject>();
				if (_result == null)
					return AutomationMaster.StaticSelf.AddComponent<LoadingServerTestObject>();
				return			_result;
			}
		}

		public static LoadingServerPanel primary
		{
			get
			{
				return				UIMgr.Instance.FindPanel<LoadingServerPanel>();
			}
		}

		public static GameObject obj_loadingServer	
		{
			get
			{
				return				Q.driver.FindIn(primary.loadingServerItem, By.Name, "loading_server_contents", true);
			}
		}

		#endregion GETTERS
	}
}
