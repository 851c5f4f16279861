/*
 * Exposes the PurchasePopupPanel's confirm and close controls and its title text to automation
 * tests, each read through primary, which looks the panel up via UIMgr on every access.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace TrilleonAutomation
{
	public class PurchasePopupPanelTestObject : MonoBehaviour
	{
		#region Components
		public static PurchasePopupPanelTestObject steps
		{
			get
			{
				PurchasePopupPanelTestObject component = AutomationMaster.StaticSelf.GetComponent<PurchasePopupPanelTestObject>();
				if (component == null)
				{
					return AutomationMaster.StaticSelf.AddComponent<PurchasePopupPanelTestObject>();
				}
				return component;
			}
		}

		public static PurchasePopupPanel primary
		{
			get
			{
				return UIMgr.Instance.FindPanel<PurchasePopupPanel>();
			}
		}
		#endregion

		#region Buttons
		/// <summary>
		/// Unlike the close button, this returns the confirm button's GameObject rather than its
		/// Button component.
		/// </summary>
		public static GameObject button_confirm
		{
			get
			{
				return primary.confirmBtn.gameObject;
			}
		}
		public static Button button_close
		{
			get
			{
				return primary.EscapeButton;
			}
		}
		#endregion

		#region GUI
		public static TextMeshProUGUI gui_title
		{
			get
			{
				return primary.titleTxt;
			}
		}
		#endregion
	}
}
