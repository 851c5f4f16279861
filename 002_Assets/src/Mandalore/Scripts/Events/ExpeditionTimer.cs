/*
 * Shows a countdown to the end of a mission's expedition attempt and calls onClose once the
 * attempt or the event's opened phase has ended and its popup is dismissed. Set resolves the
 * expedition content and event, then ticks UpdateExpeditionTimer from a once-per-second
 * notification. StopTimer unsubscribes and runs before each new subscription, so only one handler
 * stays attached.
 */
using System;
using TMPro;
using UnityEngine;

public class ExpeditionTimer : MonoBehaviour
{
    public CanvasGroup canvasGroup;
    public TextMeshProUGUI timerText;
    
    public Action onClose = null;

    private GameEvent.ExpeditionContent _expeditionContent = null;
    private GameEvent _event = null;

    void Awake()
    {
        // Hidden until Set finds expedition content for a mission.
        canvasGroup.gameObject.SetActive(false);
    }

    public void Set(Mission mission)
    {
        StopTimer();

        _expeditionContent = null;
        _event = null;
        if (mission != null && mission.IsExpedition)
        {
            _expeditionContent = mission.FindEventContentStrict<GameEvent.ExpeditionContent>();
            _event = Account.Instance.character.FindEvent(mission.event_id);
        }

        canvasGroup.gameObject.SetActive(_expeditionContent != null);

        if (_expeditionContent != null)
        {
            TalreRia.Notification.instance.EverySecond += UpdateExpeditionTimer;
            UpdateExpeditionTimer();
        }
    }

    public void Cleanup()
    {
        StopTimer();

        _expeditionContent = null;
        _event = null;

        canvasGroup.gameObject.SetActive(false);
    }

    void StopTimer()
    {
        if (TalreRia.Notification.exists)
        {
            TalreRia.Notification.instance.EverySecond -= UpdateExpeditionTimer;
        }
    }

    void UpdateExpeditionTimer()
    {
        if (timerText != null)
        {
            Timestamp attemptEndTimestamp = _expeditionContent.attemptEndsAt;
            timerText.text = attemptEndTimestamp.FormatSecondsFromNow();

            // A missing event is treated like a finished phase, and the phase check takes priority
            // over the attempt check.
            if (_event == null || _event.IsOpenedPhaseOver())
            {
                ShowPopup("EventPhaseComplete", "EventPhaseCompleteMessage");
            }
            else if (!attemptEndTimestamp.IsIncomplete)
            {
                ShowPopup("ExpeditionAttemptComplete", "ExpeditionAttemptCompleteMessage");
            }
        }
    }

    void ShowPopup(string titleKey, string bodyKey)
    {
        // While the UI is locked no popup opens and the timer stays subscribed, so the check
        // repeats on the next tick.
        if (UIMgr.Instance.IsUILocked)
            return;

        // Unsubscribing first keeps the per-second tick from opening the popup again.
        StopTimer();
        ErrorPanel.DoStandardError(LanguageManager.Get(titleKey), LanguageManager.Get(bodyKey), TriggerClose);
    }

    void TriggerClose()
    {
        if (onClose != null)
        {
            onClose();
        }
    }
}
