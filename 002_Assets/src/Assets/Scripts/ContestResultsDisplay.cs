/*
 * Holds references to the texts and avatars for showing a contest result; it has no behaviour.
 */
using TMPro;
using UnityEngine;

public class ContestResultsDisplay : MonoBehaviour
{
	public TextMeshProUGUI opponentGainTxt;
	public TextMeshProUGUI opponentTotalTxt;
	public CrewAvatarDisplay playerAvatar;
	public CrewAvatarDisplay opponentAvatar;
}
