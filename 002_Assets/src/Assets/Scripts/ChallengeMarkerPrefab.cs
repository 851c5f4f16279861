/*
 * A map marker for the cadet challenge: clicking opens the challenge panel if the captain's level
 * reaches the feature's unlock level, and otherwise shows an error naming that level. While
 * enabled it reads the character and the unlock level and redraws every second from the
 * notification ticker. Setup wires the button and is needed for clicks to work; enabling alone
 * only runs the timer.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using TalreRia;

public class ChallengeMarkerPrefab : MonoBehaviour
{
	private const string kFeatureUnlock = "gf_cadet_challenge";

	public Button button;
	public TextMeshProUGUI timeTxt;
	public CanvasGroup timeGroup;
	public GameObject iconObj;
	public GameObject animatingObj;
	public NotificationIcon notification;
	public CanvasGroup overallGroup;

	Character _character;
	int _requiredLevel;

	public void Setup()
	{
		FeatureUnlockDisplay unlock = GetComponentInChildren<FeatureUnlockDisplay>();
		if (unlock != null)
		{
			unlock.SetFeatureUnlock(kFeatureUnlock);
		}

		// Old listeners are cleared so calling Setup again does not stack click handlers.
		button.onClick.RemoveAllListeners();
		button.onClick.AddListener(() =>
		{
			// The unlock level is read again on each click rather than taken from the value cached
			// in OnEnable.
			int requiredLevel = ConfigFromServer.Instance.featuresUnlockConfig.GetUnlockLevelForFeature(kFeatureUnlock);
			if (Account.Instance.character.level >= requiredLevel)
			{
				UIMgr.Instance.GotoPanel(typeof(CadetChallengePanel));
				return;
			}

			string title = LanguageManager.instance.GetValue("InsufficientCaptainLevel");
			string format = LanguageManager.instance.GetValue("CadetChallengeOpenErrorText");
			ErrorPanel.DoStandardError(title, string.Format(format, requiredLevel), null, null);
		});
	}

	void OnEnable()
	{
		_character = Account.Instance.character;
		_requiredLevel = ConfigFromServer.Instance.featuresUnlockConfig.GetUnlockLevelForFeature(kFeatureUnlock);
		if (overallGroup != null)
		{
			overallGroup.SetVisible(true);
		}
		Notification.instance.EverySecond += UpdateTimer;
		UpdateTimer();
	}

	void OnDisable()
	{
		if (Notification.exists)
		{
			Notification.instance.EverySecond -= UpdateTimer;
		}
		// With the character cleared, a late UpdateTimer call returns at once.
		_character = null;
	}

	// the time shown is what is left of today's challenge, or the wait for the next one; the pip shows tickets left to spend
	void UpdateTimer()
	{
		if (_character == null)
		{
			return;
		}

		Cadet.Schedule schedule = _character.cadetSchedule;
		Character.Tickets tickets = _character.cadetTickets;
		bool showTime = false;
		bool showNotification = false;

		// Below the unlock level or with no schedule, the time, icon and pip are all hidden.
		if (_character.level < _requiredLevel || schedule == null)
		{
			showTime = false;
		}
		else if (schedule.IsCurrentActive)
		{
			showTime = true;
			timeTxt.text = schedule.endsAt.FormatSecondsFromNow();
			showNotification = tickets != null && tickets.Balance > 0;
		}
		else if (schedule.HasNext && schedule.nextStartsAt.IsIncomplete)
		{
			showTime = true;
			timeTxt.text = schedule.nextStartsAt.FormatSecondsFromNow();
		}

		timeGroup.SetVisible(showTime);
		iconObj.SetActive(showTime);
		animatingObj.SetActive(showNotification);

		if (notification != null)
		{
			notification.SetCount(showNotification ? tickets.Balance : 0);
		}
	}
}
