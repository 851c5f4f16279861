/*
 * Gives automation tests the shuttle bay panel and the ShuttleArea object.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;

namespace TrilleonAutomation
{
	public class ShuttleTestObject : MonoBehaviour
	{
		#region Components
		public static ShuttleTestObject steps
		{
			get
			{
				ShuttleTestObject component = AutomationMaster.StaticSelf.GetComponent<ShuttleTestObject>();
				if (component == null)
				{
					return AutomationMaster.StaticSelf.AddComponent<ShuttleTestObject>();
				}
				return component;
			}
		}

		/// <summary>
		/// Typed as UIPanel although it asks UIMgr for a ShuttleBayPanel, so callers see only
		/// UIPanel members unless they cast.
		/// </summary>
		public static UIPanel primary
		{
			get
			{
				return UIMgr.Instance.FindPanel<ShuttleBayPanel>();
			}
		}
		#endregion

		#region Getters
		/// <summary>
		/// An instance property, unlike the static members, so it is read through steps. It
		/// searches the scene for ShuttleArea on each access.
		/// </summary>
		public GameObject banana
		{
			get
			{
				GameObject container = null;
				container = Q.driver.Find(By.Name, "ShuttleArea");
				return container;
			}
		}
		#endregion
	}
}
