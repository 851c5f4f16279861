/*
 * Exposes the level-up panel's continue button and its success label to tests, resolving the panel
 * on each read.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TrilleonAutomation
{
	public class LevelUpPanelTestObject : MonoBehaviour
	{
		public static LevelUpPanelTestObject steps
		{
			get
			{
				LevelUpPanelTestObject levelUpPanelTestObject = AutomationMaster.StaticSelf.GetComponent<LevelUpPanelTestObject>();
				return (!(levelUpPanelTestObject == null)) ? levelUpPanelTestObject : AutomationMaster.StaticSelf.AddComponent<LevelUpPanelTestObject>();
			}
		}

		public static LevelUpPanel primary
		{
			get
			{
				return UIMgr.Instance.FindPanel<LevelUpPanel>();
			}
		}

		public static Button button_continue
		{
			get
			{
				// The continue button is the panel's levelActionBtn field.
				return LevelUpPanelTestObject.primary.levelActionBtn;
			}
		}

		/// <summary>
		/// Reads the same successTxt field as string_success and gui_success, so all three reflect
		/// one label.
		/// </summary>
		public static string string_title
		{
			get
			{
				return LevelUpPanelTestObject.primary.successTxt.text;
			}
		}

		public static string string_success
		{
			get
			{
				return LevelUpPanelTestObject.primary.successTxt.text;
			}
		}

		public static TextMeshProUGUI gui_success
		{
			get
			{
				return LevelUpPanelTestObject.primary.successTxt;
			}
		}
	}
}
