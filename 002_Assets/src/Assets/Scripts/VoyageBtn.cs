/*
 * Sets a voyage button's label, in-progress marker, attention marker and pulse from the voyages
 * VoyageService finds; each reference is optional and is skipped when unassigned.
 */
using TMPro;
using UnityEngine;

public class VoyageBtn : MonoBehaviour
{
	public TextMeshProUGUI stateTxt;
	public GameObject inProgressObj;
	public GameObject attentionObj;
	public UIPulse attentionPulse;

	public void SetState()
	{
		Voyage completed = VoyageService.Instance.FindCompleted();
		// A completed voyage wins: the active one is not looked up, so failed and in-progress both
		// stay false.
		Voyage active = completed == null ? VoyageService.Instance.FindActive() : null;
		bool failed = active != null && active.state == Voyage.State.failed;
		bool needsAttention = completed != null || failed;

		string text = string.Empty;
		if (completed != null)
		{
			text = LanguageManager.Get("VoyageComplete");
		}
		else if (failed)
		{
			text = LanguageManager.Get("VoyageRecall");
		}
		else if (active != null)
		{
			// Otherwise an active voyage shows its hp, e.g. 45 of 100 reads 45/100; with no voyage
			// the label stays empty and hidden.
			text = string.Format("{0}/{1}", active.hp, active.maxHp);
		}

		if (stateTxt != null)
		{
			stateTxt.gameObject.SetActive(!string.IsNullOrEmpty(text));
			stateTxt.text = text;
		}
		if (inProgressObj != null)
		{
			inProgressObj.SetActive(active != null && !failed);
		}
		if (attentionObj != null)
		{
			attentionObj.SetActive(needsAttention);
		}
		if (attentionPulse != null)
		{
			if (needsAttention)
			{
				attentionPulse.StartPulse();
			}
			else
			{
				attentionPulse.StopPulse();
			}
		}
	}
}
