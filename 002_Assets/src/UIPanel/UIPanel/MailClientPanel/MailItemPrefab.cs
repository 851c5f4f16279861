/*
 * Renders one mailbox row: the subject, a reward marker when the message has reward details, the
 * sender line and, for expiring mail, a countdown. Set fills everything in and stores the expiry
 * timestamp. Update then refreshes the countdown about once per second while the expiry is still
 * in the future.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using static Mailbox;

public class MailItemPrefab : MonoBehaviour
{
    public Image rewardIcon;
    public TextMeshProUGUI itemSubject;
    public TextMeshProUGUI itemSender;
    public Button openMailButton;
    public TextMeshProUGUI durationTxt;

    Timestamp _timeStamp;
    private float time;
	public void Set(MessageDetails mail)
	{
		if (itemSubject != null)
		{
			itemSubject.text = mail.subject;
		}

        if (mail.rewardDetails != null)
        {
            rewardIcon.gameObject.SetActive(true);
        }
        else
        {
            rewardIcon.gameObject.SetActive(false);
        }

        // An expires value of zero or less means no expiry, so the countdown is hidden.
        if (mail.expires > 0)
        {
            _timeStamp = Timestamp.FromOffset(mail.expires);
            durationTxt.gameObject.SetActive(true);
            UpdateDurationText();
        }
        else
        {
            durationTxt.gameObject.SetActive(false);
        }

		if (itemSender != null)
        {
            // Sender precedence: the player's display name first; otherwise an empty
            // fromScreenName shows the localized Starfleet sender; otherwise "From" plus the
            // screen name.
            if (mail.player != null && mail.player.displayName != null)
            {
                itemSender.text = LanguageManager.Get("From") + " " + mail.player.displayName;
            }
            else
            {
                if (mail.fromScreenName == string.Empty)
                {
                    itemSender.text = LanguageManager.Get("FromStarfleet");
                }
                else
                {
                    itemSender.text = LanguageManager.Get("From") + " " + mail.fromScreenName;
                }
            }
        }
	}

    private void Update()
    {
        // Time accumulates frame deltas and resets to 0 once it reaches one second, which
        // throttles text updates to about once per second. Once the expiry has passed, the text is
        // no longer refreshed.
        time += Time.deltaTime;
        if (_timeStamp.SecondsFromNow > 0 && time >= 1.0f)
        {
            time = 0;
            UpdateDurationText();

        }
    }

    void UpdateDurationText()
    {
        // The localized "Expires" text is joined directly to the formatted remaining time, with no
        // separator added here.
        string format = LanguageManager.Get("Expires") + "{0}";
        string result = string.Format(format, _timeStamp.FormatSecondsFromNow());
        durationTxt.text = result;
    }
}
