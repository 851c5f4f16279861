/*
 * Drives a HUD button for one game event, where SetEvent picks the label, icon and glow from
 * whether the event has not started, is running or has ended. Before the start it runs a countdown
 * that rewrites the label on each Notification.EverySecond tick. When the timestamp completes, the
 * countdown unsubscribes and fires an optional one-shot callback. Clicking opens the event UI only
 * if the character level meets the server's unlock level for the events feature; otherwise an
 * error panel shows the required level.
 */
using TalreRia;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;

public class EventHUDBtn : MonoBehaviour
{
    const string BUNDLE_NAME = "atlas_stt_icons_info";
    
    public Button eventBtn;
    public TMPro.TextMeshProUGUI eventLabelTxt;
    public WebSprite eventImage;
    public Image glowHighlight;

    GameEvent _gameEvent;
    string _timerLocKey;
    Timestamp _secondsLeft;
    
    /// <summary>
    /// One-shot action run when the countdown completes. It is cleared before it is invoked, so it
    /// cannot fire twice.
    /// </summary>
    System.Action _timerCompleteCallback;
    
    static readonly ImageRef EVENTEND = new ImageRef("event_end_icon", BUNDLE_NAME);
    static readonly ImageRef EVENTATTN = new ImageRef("event_attn_icon", BUNDLE_NAME);
    static readonly ImageRef EVENTFACTIONMISSION = new ImageRef("event_faction_missions_icon", BUNDLE_NAME);
    
    void Start() {
        eventBtn.onClick.AddListener(OnClick);
    }
    
    public void SetEvent(GameEvent gameEvent) {
        _gameEvent = gameEvent;
        
        eventLabelTxt.text = gameEvent.name;
        // Captured before any branch so that the not-yet-started path can count down to the
        // event's next begin time.
        Timestamp SecondsStartingIn = gameEvent.nextBegin;
        
        // Default icon only; each of the three branches below replaces it.
        eventImage.ImageRef = EVENTFACTIONMISSION;
        
        if (_gameEvent.IsRunning() || _gameEvent.HasEnded()) {
            if (_gameEvent.HasEnded()) {
                eventLabelTxt.text = LanguageManager.Get("Done");
                eventImage.ImageRef = EVENTEND;
            } else {
                var rewards = gameEvent.AllUnclaimedRewards();
                
                // If there are no rewards, show the next threshold rewards instead.
                bool haveNewRewards = rewards.Count > 0;
                // The next-threshold fallback only affects the icon. haveNewRewards is already
                // fixed, so the glow stays off and the label reads the next-reward text.
                if (!haveNewRewards && gameEvent.next_threshold_rewards.Length > 0) {
                    rewards = gameEvent.next_threshold_rewards;
                }
                
                if (haveNewRewards) {
                    glowHighlight.gameObject.SetActive(true);
                    eventLabelTxt.text = LanguageManager.Get("Claim");
                } else {
                    glowHighlight.gameObject.SetActive(false);
                    eventLabelTxt.text = LanguageManager.Get("EventNextReward");
                }
                
                // Example: no unclaimed rewards and an empty next threshold leave the list empty,
                // so the attention icon is shown.
                if (rewards.Count > 0) {
                    var coolest = Reward.FindCoolest(rewards);
                    eventImage.ImageRef = coolest.icon;
                } else {
                    eventImage.ImageRef = EVENTATTN;
                }
            }
        } else {
            // UpdateTimer runs once inside EnableTimer. The ComingSoon text set on the next line
            // is therefore what shows until the first EverySecond tick rewrites the label with the
            // countdown.
            EnableTimer(SecondsStartingIn, "EventRewards_Timer");
            eventLabelTxt.text = LanguageManager.Get("ComingSoon");

            var bestReward = gameEvent.BestReward();
            eventImage.ImageRef = bestReward.icon;
        }
        
        // Enable the unlock message if GF is locked
        var sdlt = eventBtn.GetComponentInChildren<FeatureUnlockDisplay>();
        if (sdlt != null) {
            sdlt.SetFeatureUnlock("gf_events");
        }
    }
    
    void EnableTimer(Timestamp secondsLeft, string locKey) {
        EnableTimer(secondsLeft, locKey, null);
    }
    
    /// <summary>
    /// Stores the timer state and draws the first value at once, rather than waiting up to a
    /// second. It then subscribes UpdateTimer to the per-second notification.
    /// </summary>
    void EnableTimer(Timestamp secondsLeft, string locKey, System.Action onComplete) {
        _secondsLeft = secondsLeft;
        _timerLocKey = locKey;
        _timerCompleteCallback = onComplete;
        
        eventLabelTxt.gameObject.SetActive(true);
        UpdateTimer();
        Notification.instance.EverySecond += UpdateTimer;
    }
    
    void UpdateTimer() {
        // With no localisation key the raw formatted time is shown; otherwise the time is passed
        // as the argument of the localised string.
        eventLabelTxt.text = (_timerLocKey == null) ? _secondsLeft.FormatSecondsFromNow() : LanguageManager.Get(_timerLocKey, _secondsLeft.FormatSecondsFromNow());
        
        if (_secondsLeft.IsComplete) {
            Notification.instance.EverySecond -= UpdateTimer;
            
            if (_timerCompleteCallback != null) {
                // The field is cleared before the call, so a callback that starts a new timer
                // keeps its own callback instead of having it wiped.
                var callback = _timerCompleteCallback;
                _timerCompleteCallback = null;
                callback();
            }
        }
    }
    
    void OnClick() {
        // The level check runs on every click, so a level-up applies without another SetEvent.
        // Example: unlock level 10 and character level 9 show the error with 10 formatted into the
        // details.
        int eventLevelUnlock = ConfigFromServer.Instance.featuresUnlockConfig.GetUnlockLevelForFeature("gf_events");
        if (Account.Instance.character.level >= eventLevelUnlock) {
            _gameEvent.OpenUI();
        } else {
            string titleKey = LanguageManager.instance.GetValue("InsufficientCaptainLevel");
            string detailsKey = LanguageManager.instance.GetValue("EventsUnlockOpenError");
            string details = string.Format(detailsKey, eventLevelUnlock);
            ErrorPanel.DoStandardError(titleKey, details);
        }
    }
}
