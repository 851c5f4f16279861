/*
 * Lets tests list mail entries, find one by subject and reach the confirm and close buttons,
 * resolving the mail panel on each read.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TrilleonAutomation
{
	public class MailPanelTestObject : MonoBehaviour
	{
		public static MailPanelTestObject steps
		{
			get
			{
				MailPanelTestObject mailPanelTestObject = AutomationMaster.StaticSelf.GetComponent<MailPanelTestObject>();
				return (!(mailPanelTestObject == null)) ? mailPanelTestObject : AutomationMaster.StaticSelf.AddComponent<MailPanelTestObject>();
			}
		}

		public static MailPanel primary
		{
			get
			{
				return UIMgr.Instance.FindPanel<MailPanel>();
			}
		}

		public static List<GameObject> button_emailList
		{
			get
			{
				return Q.driver.FindAllIn(MailPanelTestObject.primary, By.Name, "mailbox_list_item_prefab", true);
			}
		}

		/// <summary>
		/// Searches the mail list items for subject objects, drops those without a TextMeshProUGUI,
		/// keeps texts equal to title exactly, then walks up from the first match to the nearest
		/// parent holding a Button via Q.help.RetrieveFirstParentThatHasButtonScript. Returns null
		/// when no subject matches.
		/// </summary>
		public static GameObject button_mailItem(string title)
		{
			List<GameObject> list = Q.driver.FindAllIn(MailPanelTestObject.button_emailList, By.Name, "mailbox_subject_text", true).FindAll((GameObject y) => y.GetComponent<TextMeshProUGUI>() != null).FindAll((GameObject z) => z.GetComponent<TextMeshProUGUI>().text == title);
			return (!list.Any<GameObject>()) ? null : Q.help.RetrieveFirstParentThatHasButtonScript(list.First<GameObject>());
		}

		public static Button button_confirmButton
		{
			get
			{
				return MailPanelTestObject.primary.confirmButton;
			}
		}

		public static Button button_close
		{
			get
			{
				return MailPanelTestObject.primary.closeButton;
			}
		}
	}
}
