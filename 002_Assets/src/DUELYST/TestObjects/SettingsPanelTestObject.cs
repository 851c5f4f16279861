/*
 * Exposes the SettingsPanel's account buttons, its close button and the text of its switch-account
 * label to automation tests. Each is read from primary, which UIMgr looks up again on every
 * access.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace TrilleonAutomation
{
	public class SettingsPanelTestObject : MonoBehaviour
	{
		#region Components
		public static SettingsPanelTestObject steps
		{
			get
			{
				SettingsPanelTestObject component = AutomationMaster.StaticSelf.GetComponent<SettingsPanelTestObject>();
				if (component == null)
				{
					return AutomationMaster.StaticSelf.AddComponent<SettingsPanelTestObject>();
				}
				return component;
			}
		}

		public static SettingsPanel primary
		{
			get
			{
				return UIMgr.Instance.FindPanel<SettingsPanel>();
			}
		}
		#endregion

		#region Buttons
		public static Button button_createAccount
		{
			get
			{
				return primary.createAccountBtn;
			}
		}
		public static Button button_switchAccount
		{
			get
			{
				return primary.switchAccountBtn;
			}
		}
		public static Button button_close
		{
			get
			{
				return primary.closeBtn;
			}
		}
		#endregion

		#region GUI
		public static string string_loggedInAccount
		{
			get
			{
				// Returns the label's current text as a string, so a test can read the shown
				// account without handling the TextMeshPro component.
				return primary.switchAcctText.text;
			}
		}
		#endregion
	}
}
