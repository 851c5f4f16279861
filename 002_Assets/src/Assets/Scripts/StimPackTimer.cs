/*
 * Shows a countdown to the end of the character's stim pack and hides itself when it is not asked
 * for or no stim pack is active. It refreshes on StimPackChanged and on Notification's EverySecond
 * event.
 */
using UnityEngine;
using TMPro;
using TalreRia;

public class StimPackTimer : MonoBehaviour
{
	public TextMeshProUGUI timeTxt;
	public CanvasGroup group;

	bool _show;

	// shown while asked for and a stim pack is running; the text counts down to its end
	public void Show(bool show)
	{
		_show = show;
		if (show)
		{
			// Removing before adding keeps repeated Show(true) calls from subscribing twice.
			Account.Instance.character.StimPackChanged -= Refresh;
			Account.Instance.character.StimPackChanged += Refresh;
			Notification.instance.EverySecond -= Refresh;
			Notification.instance.EverySecond += Refresh;
		}
		else
		{
			Account.Instance.character.StimPackChanged -= Refresh;
			if (Notification.exists)
			{
				Notification.instance.EverySecond -= Refresh;
			}
		}
		Refresh();
	}

	void OnDestroy()
	{
		if (Account.Instance.character != null)
		{
			Account.Instance.character.StimPackChanged -= Refresh;
		}
		if (Notification.exists)
		{
			Notification.instance.EverySecond -= Refresh;
		}
	}

	void Refresh()
	{
		StimPack stimpack = Account.Instance.character.stimpack;
		// Show(false) sets _show to false, so its Refresh hides the timer even while a stim pack
		// is running.
		bool active = _show && stimpack != null && stimpack.IsActive;
		gameObject.SetActive(active);
		if (group != null)
		{
			group.SetVisible(active);
		}
		if (active && timeTxt != null)
		{
			timeTxt.text = stimpack.ends_at.FormatSecondsFromNow();
		}
	}
}
