/*
 * Keeps the HUD's shuttle and voyage buttons in step with the game state. Init drops any earlier
 * hookup and then subscribes Refresh to the character's shuttle changes and to a once-a-second
 * tick. Refresh shows each button only while it has something to count. OnDestroy undoes the
 * subscriptions.
 */
using UnityEngine;
using UnityEngine.UI;
using TalreRia;

public class HUDNotifier : MonoBehaviour
{
	public CanvasGroup group;

	public Button shuttlesBtn;
	public NotificationIcon shuttlesNotification;
	public Button voyageBtn;
	public NotificationIcon voyageNotification;

	Character _character;

	// the HUD's column of notices for work that finished while the player was elsewhere: returned shuttles and a voyage to claim
	public void Init()
	{
		// Tearing down first means that calling Init again does not stack a second pair of Refresh
		// subscriptions.
		Teardown();
		_character = Account.Instance.character;
		_character.ShuttlesChanged += Refresh;
		Notification.instance.EverySecond += Refresh;

		if (shuttlesBtn != null)
		{
			// Clearing the listeners first keeps a repeated Init from adding the same click
			// handler twice.
			shuttlesBtn.onClick.RemoveAllListeners();
			shuttlesBtn.onClick.AddListener(() => UIMgr.Instance.GotoPanel(typeof(ShuttleBayPanel)));
		}
		if (voyageBtn != null)
		{
			voyageBtn.onClick.RemoveAllListeners();
			voyageBtn.onClick.AddListener(OpenVoyage);
		}
		Refresh();
	}

	void OnDestroy()
	{
		Teardown();
	}

	void Teardown()
	{
		if (_character != null)
		{
			_character.ShuttlesChanged -= Refresh;
			_character = null;
		}
		// The tick is unsubscribed only while a Notification instance exists.
		if (Notification.exists)
		{
			Notification.instance.EverySecond -= Refresh;
		}
	}

	public void Refresh()
	{
		if (_character == null)
		{
			return;
		}

		int shuttles = _character.GetCompletedShuttleAdventuresCount();
		SetNotice(shuttlesBtn, shuttlesNotification, shuttles);

		Voyage voyage = VoyageService.Instance.FindCompleted();
		// A completed voyage counts as one notice, so its icon shows 0 or 1.
		SetNotice(voyageBtn, voyageNotification, voyage != null ? 1 : 0);
	}

	static void SetNotice(Button button, NotificationIcon icon, int count)
	{
		if (button != null)
		{
			button.gameObject.SetActive(count > 0);
		}
		if (icon != null)
		{
			icon.SetCount(count);
		}
	}

	static void OpenVoyage()
	{
		Voyage voyage = VoyageService.Instance.FindCompleted();
		// A missing or failed voyage opens the details panel; any other completed voyage opens the
		// summary.
		if (voyage != null && voyage.state != Voyage.State.failed)
		{
			UIMgr.Instance.GotoPanel(typeof(VoyageSummaryPanel));
		}
		else
		{
			UIMgr.Instance.GotoPanel(typeof(VoyageDetailsPanel));
		}
	}
}
