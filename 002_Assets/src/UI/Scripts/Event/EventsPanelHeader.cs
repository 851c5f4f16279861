/*
 * Drives the header shared by the event panels: the event name or an overridden title, the event
 * icon, a countdown timer and optional rules and refresh buttons. Set stores the event, draws the
 * name and timer, and subscribes UpdateDurationTime to the per-second notification. Cleanup
 * removes that subscription and hides the refresh button, so each owning panel calls it on exit.
 * The timer also unsubscribes itself once the event's end has passed.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using TalreRia;

public class EventsPanelHeader : MonoBehaviour
{
    public Button btnClose;
    public Button backBtn;

    public TextMeshProUGUI eventHeaderTxt;
    public TextMeshProUGUI timerTitleTxt;
    public TextMeshProUGUI timerTxt;

    public Image eventIcon;
    public WebSprite eventSprite;

    public Button rulesBtn;
    public Button refreshBtn;
    private GameEvent _gameEvent;

    void Start()
    {
        // The rules and refresh buttons are optional references, hence the null checks here and in
        // the refresh methods.
        if (rulesBtn != null)
        {
            rulesBtn.onClick.AddListener(OnRulesOpen);
        }

        if (refreshBtn != null)
        {
            refreshBtn.gameObject.SetActive(false);
        }
    }

    public void Set(GameEvent gameEvent)
    {
        _gameEvent = gameEvent;
        eventHeaderTxt.text = _gameEvent.name;

        if (eventSprite != null && gameEvent.content != null)
        {
            eventSprite.ImageRef = gameEvent.content.Icon;
        }

        UpdateDurationTime();

        // Each Set adds one more subscription and each Cleanup removes one, so Set should be
        // paired with Cleanup.
        Notification.instance.EverySecond += UpdateDurationTime;
    }

    protected void UpdateDurationTime()
    {
        // Before the start, the timer counts down to nextBegin; with one phase it counts to
        // NextEnd; with several phases the title shows the phase number counted from 1, e.g. index
        // 1 of 3 phases gives arguments 2 and 3.
        if (_gameEvent.nextBegin.IsIncomplete)
        {
            timerTitleTxt.text = LanguageManager.Get("ComingSoon");
            timerTxt.text = _gameEvent.nextBegin.FormatSecondsFromNow();
        }
        else if (_gameEvent.phases.Count == 1)
        {
            timerTitleTxt.text = LanguageManager.Get("TimeRemaining");
            timerTxt.text = _gameEvent.NextEnd.FormatSecondsFromNow();
        }
        else if (_gameEvent.phases.Count > 1)
        {
            var currentPhase = _gameEvent.CurrentPhase();
            // With no current phase, or with zero phases after the start, the timer texts keep
            // their previous values.
            if (currentPhase != null)
            {
                timerTitleTxt.text =
                    LanguageManager.Get("EventPhaseTimer", currentPhase.index + 1, _gameEvent.phases.Count);
                timerTxt.text = _gameEvent.NextEnd.FormatSecondsFromNow();
            }
        }

        // Once the end has passed, the per-second updates stop and the last drawn values stay on
        // screen.
        if (_gameEvent.NextEnd.IsComplete)
        {
            Notification.instance.EverySecond -= UpdateDurationTime;
        }
    }

    public void Cleanup()
    {
        // Cleanup checks for a null notification instance before unsubscribing.
        if (Notification.instance != null)
        {
            Notification.instance.EverySecond -= UpdateDurationTime;
        }

        HideRefreshButton();
    }

    private void OnRulesOpen()
    {
        EventRulesPopup.Open(_gameEvent);
    }

    public void ToggleIcon(bool enable)
    {
        // Only the colour changes; the GameObject stays active.
        eventIcon.color = enable ? UIConfig.UIColor.White : UIConfig.UIColor.Transparent;
    }

    public void ToggleBackButton(bool enable)
    {
        backBtn.image.color = enable ? UIConfig.UIColor.Orange : UIConfig.UIColor.Transparent;
    }

    /// <summary>
    /// A null key restores the event name; any other key is localized before being shown.
    /// </summary>
    public void OverrideTitle(string overrideLocKey)
    {
        if (overrideLocKey != null)
        {
            overrideLocKey = LanguageManager.Get(overrideLocKey);
        }

        OverrideTitleDirect(overrideLocKey);
    }

    public void OverrideTitleDirect(string title)
    {
        eventHeaderTxt.text = title == null ? _gameEvent.name : title;
    }

    public void ShowRefreshButton(UnityEngine.Events.UnityAction clickAction)
    {
        if (refreshBtn != null)
        {
            refreshBtn.gameObject.SetActive(true);
            // Old listeners are removed first so only the latest action runs on a click.
            refreshBtn.onClick.RemoveAllListeners();
            refreshBtn.onClick.AddListener(clickAction);
        }
    }

    public void HideRefreshButton()
    {
        if (refreshBtn != null)
        {
            refreshBtn.onClick.RemoveAllListeners();
            refreshBtn.gameObject.SetActive(false);
        }
    }
}
