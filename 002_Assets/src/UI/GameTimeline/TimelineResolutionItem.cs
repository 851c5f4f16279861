/*
 * Shows a faction victory prompt only once completion reaches 100 and showResolution is true.
 * Values above 100 clamp, so 120 becomes 100, and the title puts the faction name into a localized
 * format string.
 */
using UnityEngine;
using UnityEngine.UI;

public class TimelineResolutionItem : MonoBehaviour
{
	public Button                btn;
	public TMPro.TextMeshProUGUI factionTitle;

	
	public void Set(string factionName, int completionAmt, bool showResolution)
	{
		completionAmt = completionAmt > 100 ? 100 : completionAmt;
		gameObject.SetActive(completionAmt >= 100 && showResolution);
		if (completionAmt >= 100)
		{
			factionTitle.text   = string.Format(LanguageManager.Get("DisputeFactionVictorySelect"), factionName);
		}
	}
}
