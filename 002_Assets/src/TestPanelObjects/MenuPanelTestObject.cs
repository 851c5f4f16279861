/*
 * Exposes the menu panel's settings, mail and equipment buttons to tests, resolving the panel on
 * every read.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TrilleonAutomation
{
	public class MenuPanelTestObject : MonoBehaviour
	{
		public static MenuPanelTestObject steps
		{
			get
			{
				MenuPanelTestObject menuPanelTestObject = AutomationMaster.StaticSelf.GetComponent<MenuPanelTestObject>();
				return (!(menuPanelTestObject == null)) ? menuPanelTestObject : AutomationMaster.StaticSelf.AddComponent<MenuPanelTestObject>();
			}
		}

		public static MenuPanel primary
		{
			get
			{
				return UIMgr.Instance.FindPanel<MenuPanel>();
			}
		}

		public static Button button_settings
		{
			get
			{
				return MenuPanelTestObject.primary.settingsButton;
			}
		}

		public static Button button_mail
		{
			get
			{
				return MenuPanelTestObject.primary.mailButton;
			}
		}

		public static Button button_equipment
		{
			get
			{
				// The equipment button is the panel's inventoryButton field.
				return MenuPanelTestObject.primary.inventoryButton;
			}
		}
	}
}
