/*
 * Exposes the QuestPopup's travel button, quest title and reward previews to automation tests. The
 * button and title come from fields of primary, while the previews are found on every call by
 * searching under the panel for objects named item_display(Clone).
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;

namespace TrilleonAutomation
{
	public class QuestPopupTestObject : MonoBehaviour
	{
		#region Components
		public static QuestPopupTestObject steps
		{
			get
			{
				// One shared instance lives on AutomationMaster.StaticSelf and is added on first
				// use.
				QuestPopupTestObject component = AutomationMaster.StaticSelf.GetComponent<QuestPopupTestObject>();
				if (component == null)
				{
					return AutomationMaster.StaticSelf.AddComponent<QuestPopupTestObject>();
				}
				return component;
			}
		}

		public static QuestPopup primary
		{
			get
			{
				return UIMgr.Instance.FindPanel<QuestPopup>();
			}
		}
		#endregion

		#region Buttons
		public static Button button_travel
		{
			get
			{
				return primary.actionBtn;
			}
		}
		#endregion

		#region GUI
		public static TextMeshProUGUI gui_title
		{
			get
			{
				return primary.questName;
			}
		}
		#endregion

		#region List Items
		public static List<GameObject> objs_rewardsPreview
		{
			get
			{
				return Q.driver.FindAllIn(primary, By.Name, "item_display(Clone)", true);
			}
		}
		#endregion
	}
}
