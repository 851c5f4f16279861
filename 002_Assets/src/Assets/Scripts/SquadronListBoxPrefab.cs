/*
 * Fills one row of the squadron list with the name, a size/maxSize count and a join button whose
 * label and state follow the squadron's enrollment.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SquadronListBoxPrefab : MonoBehaviour
{
	public Button squadJoinButton;
	public TextMeshProUGUI squadJoinText;
	public TextMeshProUGUI squadNameTxt;
	public TextMeshProUGUI squadMembersCountTxt;

	public void Set(Fleet.FleetDetails squad)
	{
		squadNameTxt.text = squad.fleetName.ToUpper();
		squadMembersCountTxt.text = squad.size + "/" + squad.maxSize;

		// A maxSize of 0 or less never counts as full, so 5/0 still shows a join state.
		bool isFull = squad.maxSize > 0 && squad.size >= squad.maxSize;
		// Any earlier click listener is removed; none is added here.
		squadJoinButton.onClick.RemoveAllListeners();
		squadJoinButton.interactable = !isFull && squad.EntrollmentState() != Fleet.FleetType.CLOSED;
		if (isFull)
		{
			squadJoinText.text = LanguageManager.Get("SquadFull");
		}
		else if (squad.IsRestricted())
		{
			squadJoinText.text = LanguageManager.Get("SquadApply");
		}
		else if (squad.IsOpen())
		{
			squadJoinText.text = LanguageManager.Get("SquadJoin");
		}
		else
		{
			squadJoinText.text = LanguageManager.Get("SquadClosed");
		}
	}
}
