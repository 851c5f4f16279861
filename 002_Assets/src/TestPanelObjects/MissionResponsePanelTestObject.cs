/*
 * Exposes the mission response panel's content, buttons and texts to tests, mostly through the
 * panel's UI field. Text getters come in pairs: the string_ properties return the current text,
 * and the gui_ properties return the label component itself.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TrilleonAutomation
{
	public class MissionResponsePanelTestObject : MonoBehaviour
	{
		public static MissionResponsePanelTestObject steps
		{
			get
			{
				MissionResponsePanelTestObject missionResponsePanelTestObject = AutomationMaster.StaticSelf.GetComponent<MissionResponsePanelTestObject>();
				return (!(missionResponsePanelTestObject == null)) ? missionResponsePanelTestObject : AutomationMaster.StaticSelf.AddComponent<MissionResponsePanelTestObject>();
			}
		}

		public static MissionResponsePanel primary
		{
			get
			{
				return UIMgr.Instance.FindPanel<MissionResponsePanel>();
			}
		}

		public static GameObject obj_panelContent
		{
			get
			{
				// The content object is found by name, not through the UI field.
				return Q.driver.FindIn(MissionResponsePanelTestObject.primary, By.Name, "panel_content", true);
			}
		}

		public static Button button_continue
		{
			get
			{
				// Continue maps to the UI's panelBtn.
				return MissionResponsePanelTestObject.primary.UI.panelBtn;
			}
		}

		public static Button button_confirm
		{
			get
			{
				return MissionResponsePanelTestObject.primary.UI.confirmBtn;
			}
		}

		public static Button button_cancel
		{
			get
			{
				return MissionResponsePanelTestObject.primary.UI.cancelBtn;
			}
		}

		/// <summary>
		/// Builds a new list holding the Button of each NarrativeOptionButton in optionButtons
		/// order, so list indexes follow the option order; no options yields an empty list.
		/// </summary>
		public static List<Button> buttons_options
		{
			get
			{
				List<NarrativeOptionButton> list = MissionResponsePanelTestObject.primary.UI.optionButtons.ToList<NarrativeOptionButton>();
				List<Button> list2 = new List<Button>();
				for (int i = 0; i < list.Count; i++)
				{
					list2.Add(list[i].Button);
				}
				return list2;
			}
		}

		public static string string_confirm
		{
			get
			{
				return MissionResponsePanelTestObject.primary.UI.confirmTxt.text;
			}
		}

		public static TextMeshProUGUI gui_confirm
		{
			get
			{
				return MissionResponsePanelTestObject.primary.UI.confirmTxt;
			}
		}

		public static string string_narrative
		{
			get
			{
				return MissionResponsePanelTestObject.primary.UI.narrativeTxt.text;
			}
		}

		public static TextMeshProUGUI gui_narrative
		{
			get
			{
				return MissionResponsePanelTestObject.primary.UI.narrativeTxt;
			}
		}
	}
}
