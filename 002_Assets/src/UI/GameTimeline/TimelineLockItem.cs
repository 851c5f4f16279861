/*
 * Sets a future phase placeholder's label. The vote group is optional and shows only on the last
 * placeholder of a phase that has a vote.
 */
using UnityEngine;
using UnityEngine.UI;

public class TimelineLockItem : MonoBehaviour
{
	public Button                btn;
	public TMPro.TextMeshProUGUI lockText;
	public GameObject            voteGroup;


	public void Set(string text, bool lastInPhase, bool hasVote)
	{
		lockText.text = text;
		if (voteGroup != null)
			voteGroup.SetActive(lastInPhase && hasVote);
	}
}
