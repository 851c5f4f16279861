/*
 * Exposes the sector map UI panel's buttons to automation tests, each read from a field of
 * primary, which UIMgr looks up on every access.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace TrilleonAutomation
{
	public class SectorMapUIPanelTestObject : MonoBehaviour
	{
		#region Components
		public static SectorMapUIPanelTestObject steps
		{
			get
			{
				SectorMapUIPanelTestObject component = AutomationMaster.StaticSelf.GetComponent<SectorMapUIPanelTestObject>();
				if (component == null)
				{
					return AutomationMaster.StaticSelf.AddComponent<SectorMapUIPanelTestObject>();
				}
				return component;
			}
		}

		public static SectorMapUIPanel primary
		{
			get
			{
				return UIMgr.Instance.FindPanel<SectorMapUIPanel>();
			}
		}
		#endregion

		#region Buttons
		public static Button button_next
		{
			get
			{
				return primary.nextPOIBtn;
			}
		}

		/// <summary>
		/// A test that presses button_system presses the panel's close button, since closeBtn is
		/// the field returned here.
		/// </summary>
		public static Button button_system
		{
			get
			{
				return primary.closeBtn;
			}
		}

		public static Button button_timePortal
		{
			get
			{
				return primary.shopBtn;
			}
		}

		public static Button button_voyages
		{
			get
			{
				return primary.voyageBtn;
			}
		}
		#endregion
	}
}
