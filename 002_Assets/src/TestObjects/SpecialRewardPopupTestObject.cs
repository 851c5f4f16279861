/*
 * Exposes the SpecialRewardPopup's title and amount text, and the file name of its preview image,
 * to automation tests, each read through primary on every access.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

namespace TrilleonAutomation
{
	public class SpecialRewardPopupTestObject : MonoBehaviour
	{
		#region Components
		public static SpecialRewardPopupTestObject steps
		{
			get
			{
				SpecialRewardPopupTestObject component = AutomationMaster.StaticSelf.GetComponent<SpecialRewardPopupTestObject>();
				if (component == null)
				{
					return AutomationMaster.StaticSelf.AddComponent<SpecialRewardPopupTestObject>();
				}
				return component;
			}
		}

		public static SpecialRewardPopup primary
		{
			get
			{
				return UIMgr.Instance.FindPanel<SpecialRewardPopup>();
			}
		}
		#endregion

		#region GUI
		public static TextMeshProUGUI gui_rewardTitle
		{
			get
			{
				return primary.bigText;
			}
		}

		public static TextMeshProUGUI gui_rewardAmount
		{
			get
			{
				return primary.txtAmount;
			}
		}

		public static string string_itemsUniqueImageFileName
		{
			get
			{
				// Splits the image path on forward and back slashes and keeps the last piece. For
				// example, rewards/items/gem_01 gives gem_01.
				return primary.previewImg.ImageRef.file.Split(new char[] { '/', '\\' }).Last();
			}
		}
		#endregion
	}
}
