/*
 * Finds the select button of a ship in the ship selection grid by the ship's position among the
 * grid's children.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TrilleonAutomation
{
	public class ShipSelectPanelTestObject : MonoBehaviour
	{
		public static ShipSelectPanel primary
		{
			get
			{
				return UIMgr.Instance.FindPanel<ShipSelectPanel>();
			}
		}

		public static GameObject ShipSelectionButton(int shipSelection)
		{
			GameObject container = null;
			GameObject contentPage = null;

			// Finds the panel by its object name in the scene rather than through primary.
			container = Q.driver.Find(By.Name, "ShipSelectPanel");
			contentPage = Q.driver.FindIn(container, By.Name, "content_grid_root");

			GameObject button = null;
			button = Q.help.ReturnChildByIndex(shipSelection, contentPage);
			button = Q.driver.FindIn(button, By.Name, "select_btn");

			return button;
		}
	}
}
