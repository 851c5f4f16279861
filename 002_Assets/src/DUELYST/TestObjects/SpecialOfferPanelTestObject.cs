/*
 * Exposes the close button of the SpecialOfferPanel to automation tests.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace TrilleonAutomation
{
	public class SpecialOfferPanelTestObject : MonoBehaviour
	{
		#region Components
		public static SpecialOfferPanelTestObject steps
		{
			get
			{
				SpecialOfferPanelTestObject component = AutomationMaster.StaticSelf.GetComponent<SpecialOfferPanelTestObject>();
				if (component == null)
				{
					return AutomationMaster.StaticSelf.AddComponent<SpecialOfferPanelTestObject>();
				}
				return component;
			}
		}

		public static SpecialOfferPanel primary
		{
			get
			{
				return UIMgr.Instance.FindPanel<SpecialOfferPanel>();
			}
		}
		#endregion

		#region Buttons
		public static Button button_close
		{
			get
			{
				// The only accessor here that handles a missing panel, returning null instead of
				// dereferencing it. primary is looked up twice: once for the check and once for
				// the read.
				if (primary != null)
				{
					return primary.storeCloseButton;
				}
				return null;
			}
		}
		#endregion
	}
}
