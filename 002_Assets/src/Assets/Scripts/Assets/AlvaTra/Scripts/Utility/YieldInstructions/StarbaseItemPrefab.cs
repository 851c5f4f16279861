/*
 * Holds the icon and quantity text for one starbase item view.
 */
using TMPro;
using UnityEngine;

namespace Assets.AlvaTra.Scripts.Utility.YieldInstructions
{
	public class StarbaseItemPrefab : MonoBehaviour
	{
		public WebSprite imageSprite;
		public TextMeshProUGUI qtyTxt;
	}
}
