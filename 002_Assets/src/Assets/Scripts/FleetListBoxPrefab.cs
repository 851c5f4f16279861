/*
 * Fills one row of a fleet list from a Fleet.FleetDetails: the upper-cased name, the member count
 * as size/maxSize (for example 12/30), the minimum level text, the description and the emblem. The
 * join button's label and colours then depend on how the fleet takes members.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FleetListBoxPrefab : MonoBehaviour
{
	public Button fleetJoinButton;
	public TextMeshProUGUI fleetJoinText;
	public TextMeshProUGUI fleetNameTxt;
	public TextMeshProUGUI fleetMembersCountTxt;
	public TextMeshProUGUI fleetMinimumLevelTxt;
	public TextMeshProUGUI fleetPitchTxt;
	public WebSprite fleetEmblem;

	public void Set(Fleet.FleetDetails fleet)
	{
		fleetNameTxt.text = fleet.fleetName.ToUpper();
		fleetMembersCountTxt.text = fleet.size + "/" + fleet.maxSize;
		fleetMinimumLevelTxt.text = fleet.MinLevelString();
		fleetPitchTxt.text = fleet.desc;
		fleetEmblem.ImageRef = fleet.GetIconRef();

		// ColorBlock is a struct, so this is a copy; the edited copy must be assigned back to the
		// button for the new colours to take effect.
		ColorBlock colors = fleetJoinButton.colors;
		// A restricted fleet shows Apply in blue unless IsInvitation is true; every other case
		// shows Join in orange.
		if (fleet.IsRestricted() && !fleet.IsInvitation())
		{
			fleetJoinText.text = LanguageManager.Get("FleetApply");
			colors.highlightedColor = UIConfig.UIColor.BlueHighlight;
			colors.normalColor = UIConfig.UIColor.Blue;
		}
		else
		{
			fleetJoinText.text = LanguageManager.Get("FleetJoin");
			colors.highlightedColor = UIConfig.UIColor.OrangeHighlight;
			colors.normalColor = UIConfig.UIColor.Orange;
		}
		fleetJoinButton.colors = colors;
		// Any handler added for an earlier fleet is dropped, so it cannot fire for this one.
		fleetJoinButton.onClick.RemoveAllListeners();
	}
}
