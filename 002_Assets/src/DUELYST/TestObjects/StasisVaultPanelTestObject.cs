/*
 * Provides the steps component and the StasisVaultPanel lookup for automation tests. primary is
 * typed as UIPanel, so members specific to StasisVaultPanel need a cast.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace TrilleonAutomation
{
	public class StasisVaultPanelTestObject : MonoBehaviour
	{
		#region Components
		public static StasisVaultPanelTestObject steps
		{
			get
			{
				StasisVaultPanelTestObject component = AutomationMaster.StaticSelf.GetComponent<StasisVaultPanelTestObject>();
				if (component == null)
				{
					return AutomationMaster.StaticSelf.AddComponent<StasisVaultPanelTestObject>();
				}
				return component;
			}
		}

		public static UIPanel primary
		{
			get
			{
				return UIMgr.Instance.FindPanel<StasisVaultPanel>();
			}
		}
		#endregion
	}
}
