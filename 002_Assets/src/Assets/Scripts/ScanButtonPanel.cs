/*
 * Drives two scan buttons: one that either starts a scan or buys a speedup while a cooldown runs
 * and shows the countdown, and a rewarded-video button shown only while the scan ad is active.
 * Start wires the clicks and subscribes to ad availability. OnEnable and OnDisable hook the
 * character's scan-data event, and Update refreshes the countdown while a cooldown is running. The
 * button path sends a normal or premium scan for the stored dispute id, the video path sends an ad
 * scan, and both end in OnScanResults, which unlocks the UI and shows a quest, mission, loot or
 * failure popup.
 */
using UnityEngine;
using JalvoLio.Ads;
using TalreRia;
using System.Text;
using System;

public class ScanButtonPanel : MonoBehaviour
{
    public BuyButton scanBuyBtn;
    public BuyButton scanVideoBtn;
    public NotificationIcon scanNotification;
    public NotificationIcon scanVideoNotification;

    /// <summary>
    /// Invoked right after a normal or premium scan request is sent from the confirmation popup;
    /// the video path never calls it.
    /// </summary>
    public Action onScanStarted;

    /// <summary>
    /// Sent with normal and premium scans; stays 0 until SetDisputeId is called.
    /// </summary>
    int _disputeId;

    void Start()
    {
        // Sets the video button's visibility from the current ad availability, since the
        // subscription below only reports later changes.
        UpdateScanVideoButton();

        //Scan video button is always configured via Lang file
        //because there are no files or api to control visibility, and the rest of the props
        //are the same as the 'active' state of the scan button
        var videoButtonIcon = new ImageRef("video_icon", "atlas_stt_icons_info");
        scanVideoBtn.SetManual(LanguageManager.Get("ScanButtonActive"), LanguageManager.Get("WarpWatchVideo"), videoButtonIcon);

        //update state when ad availablility changes
        AdContext.Default.Subscribe(VideoAds.stt_rewarded_scan, OnAdChanged);

        // Both click listeners, including the video button's, are added only when scanBuyBtn is
        // assigned.
        if (scanBuyBtn != null)
        {
            scanBuyBtn.button.onClick.AddListener(OnScanClick);
            scanVideoBtn.button.onClick.AddListener(OnWatchVideo);
        }
    }

    /// <summary>
    /// Ignores the channel and flag passed in and rereads availability instead.
    /// </summary>
    void OnAdChanged(VideoAds channel, bool active)
    {
        UpdateScanVideoButton();
    }

    void OnDestroy()
    {
        AdContext.Default.Unsubscribe(VideoAds.stt_rewarded_scan, OnAdChanged);
    }

    static void OnWatchVideo()
    {
        // The UI is locked only when TryWatch accepts the request. HandleVideoResult unlocks it
        // for an incomplete view, and otherwise OnScanResults or the error handler unlocks it.
        if (AdContext.Default.TryWatch(VideoAds.stt_rewarded_scan, HandleVideoResult))
        {
            UIMgr.Instance.IsUILocked = true;
        }
    }

    static void HandleVideoResult(bool complete)
    {
        if (complete)
        {
            // Video scans always send dispute id 0, not _disputeId.
            ScanMessages.DoScanWithAd(0, OnScanResults, ErrorPanel.DoStandardErrorUnlockUI);
        }
        else
        {
            UIMgr.Instance.IsUILocked = false;
        }
    }

    void OnEnable()
    {
        UpdateScanButton();
        // Removed again in OnDisable, so each enable adds exactly one subscription.
        Account.Instance.character.ScanDataUpdated += UpdateScanButton;
    }

    public void UpdateScanVideoButton()
    {
        var active = AdContext.Default.IsActive(VideoAds.stt_rewarded_scan);
        this.scanVideoBtn.gameObject.SetActive(active);
        this.scanVideoNotification.gameObject.SetActive(active);
    }

    void OnDisable()
    {
        Character ch = Account.Instance.character;
        if (ch != null)
        {
            ch.ScanDataUpdated -= UpdateScanButton;
        }
        // Stops the countdown polling; the next OnEnable calls UpdateScanButton, which restarts it
        // if the cooldown is still running.
        refreshScan = false;
    }

    public void SetDisputeId(int disputeId)
    {
        this._disputeId = disputeId;
    }

    /// <summary>
    /// Seconds accumulated since the last countdown refresh; it only grows while refreshScan is
    /// set.
    /// </summary>
    float time;
    bool refreshScan;

    void Update()
    {
        if (refreshScan)
        {
            time += Time.deltaTime;
            // Throttles refreshes: at 60 fps roughly 31 frames pass before time exceeds 0.5 and
            // the label is redrawn.
            if (time > 0.5f)
            {
                time = 0;
                Character ch = Account.Instance.character;
                if (ch.scanCooldown.IsIncomplete)
                {
                    UpdateScanTime();
                }
                else
                {
                    // Once the cooldown has ended, this switches the button back to its active
                    // state and stops polling.
                    UpdateScanButton();
                    refreshScan = false;
                }
            }
        }
    }

    void UpdateScanTime()
    {
        Character ch = Account.Instance.character;
        Timestamp timeRemaining = ch.scanCooldown;
        if (scanBuyBtn)
        {
            // The countdown is written into the cost label, which UpdateScanButton also reads as
            // the cost text in the cooling state.
            scanBuyBtn.costTxt.text = timeRemaining.FormatSecondsFromNow();
        }
    }

    public void UpdateScanButton()
    {
        // The notification badge shows 1 when a scan is available and 0 while cooling down.
        int eventCount = 0;
        if (ScanCoolingDown())
        {
            if (scanBuyBtn != null)
            {
                // Reuses the current label text as the cost, and UpdateScanTime then overwrites it
                // with a fresh countdown.
                scanBuyBtn.SetManual(
                    LanguageManager.Get("ScanButtonCooling"),
                    scanBuyBtn.costTxt.text,
                    null);
            }

            UpdateScanTime();
            refreshScan = true;
        }
        else
        {
            eventCount += 1;
            if (scanBuyBtn != null)
            {
                scanBuyBtn.Set(LanguageManager.Get("ScanButtonActive"), null);
            }
        }

        if (scanNotification != null)
        {
            scanNotification.SetCount(eventCount);
        }
    }

    int SpeedUpCost()
    {
        Character ch = Account.Instance.character;
        Timestamp timeRemaining = ch.scanCooldown;
        ConfigFromServer.ScanConfig scans = ConfigFromServer.Instance.scans;
        // The speedup price comes from the server scan config, based on the remaining cooldown
        // seconds.
        return scans.PredictSpeedupCost(timeRemaining.SecondsFromNow);
    }

    bool ScanCoolingDown()
    {
        Character ch = Account.Instance.character;
        return ch.scanCooldown.IsIncomplete;
    }

    int ScanSpeedupLimit()
    {
        var vips = ConfigFromServer.Instance.vip.values;
        int table;
        // FetchCurrent fills in the current value of the per-day speedup table. OnScanClick treats
        // a negative value as no limit.
        vips.FetchCurrent(vips.scanSpeedupsPerDay, out table);
        return table;
    }

    void OnScanClick()
    {
        Character ch = Account.Instance.character;
        // A click during cooldown is a premium speedup priced in purchasable premium currency;
        // otherwise no cost is passed to the popup.
        bool premium = ScanCoolingDown();
        string limitMessage = string.Empty;
        Cost cost = premium ? new Cost(SpeedUpCost(), Currency.PremiumPurchasable) : null;
        int limit = ScanSpeedupLimit();
        bool has_limit = limit >= 0;
        int times = ch.scanSpeedupsToday;
        // Example: with a limit of 3 and 3 speedups today, a click during cooldown shows the limit
        // popup instead of a purchase. A scan outside cooldown is never blocked by the limit.
        if (premium && has_limit && times >= limit)
        {
            PurchasePopupPanel.Build()
                .TitleKey("ScanFailed")
                .TMessage("ScanSpeedupAtLimit", limit)
                .VipLimitHit()
                .Show();
        }
        else
        {
            var message = new StringBuilder();
            if (has_limit)
            {
                // The "times today" text is shown whenever a limit exists, even when the scan is
                // not premium.
                limitMessage = LanguageManager.Get("ScanSpeedupTimesToday", times, limit);
            }
            message.Append(LanguageManager.Get("ScanSpeedupPrompt"));

            PurchasePopupPanel.Build()
                .TitleKey("PurchaseConfirm")
                .Message(message.ToString())
                .LimitMessage(limitMessage)
                .Cost(cost)
                .OnCompletion(() =>
                {
                    // premium was captured when the popup opened, so the request type follows the
                    // cooldown state at click time, not at confirmation.
                    if (premium)
                    {
                        ScanMessages.DoPremiumScan(_disputeId, OnScanResults, ErrorPanel.DoStandardErrorUnlockUI);
                    }
                    else
                    {
                        ScanMessages.DoScan(_disputeId, OnScanResults, ErrorPanel.DoStandardErrorUnlockUI);
                    }

                    if (onScanStarted != null)
                    {
                        onScanStarted();
                    }
                })
                .Show();
        }
    }

    /// <summary>
    /// Shared handler for normal, premium and video scan responses.
    /// </summary>
    public static void OnScanResults(NetMsg.Response response)
    {
        // release UI lock
        UIMgr.Instance.IsUILocked = false;

        Scan.ScanResults results = new Scan.ScanResults();
        response.DeserializeInto(results);

        Scan scan = results.scan;
        // A response without a scan is shown as a failed scan.
        if (scan != null)
        {
            if (TelveVia.SpaceShip.instance.model != null)
            {
                TelveVia.SpaceShip.instance.model.PlayScanFX();
            }

            // A quest offer takes precedence over a mission offer. Both are voiced by the crew
            // member with the highest science skill, and confirming travels to the quest and
            // resumes it.
            if (scan.questGiven > 0)
            {
                Character ch = Account.Instance.character;
                Quest quest = ch.GetQuestForId(scan.questGiven);
                var crew = ch.FindCrewWithHighestSkill(Skill.science_skill);
                var confirmContext = new MissionResponsePanel.ConfirmContext
                {
                    speakerImage = crew.full_body,
                    speakerName = crew.name,
                    text = scan.description,
                    confirmText = LanguageManager.Get("Engage"),
                    onConfirm = quest.TravelAndResumeNoConfirm
                };
                MissionResponsePanel.ShowConfirm(confirmContext);
            }
            else if (scan.missionGiven > 0)
            {
                Character ch = Account.Instance.character;
                Mission mission = ch.GetMissionById(scan.missionGiven);
                Quest quest = mission.current_quest;
                var crew = ch.FindCrewWithHighestSkill(Skill.science_skill);
                var confirmContext = new MissionResponsePanel.ConfirmContext
                {
                    speakerImage = crew.full_body,
                    speakerName = crew.name,
                    text = scan.description,
                    confirmText = LanguageManager.Get("Engage"),
                    onConfirm = quest.TravelAndResumeNoConfirm
                };
                MissionResponsePanel.ShowConfirm(confirmContext);
            }
            else
            {
                //video is promoted only when the scan video ad is active and can be reserved;
                //the confirmation panel needs to know this to offer another video scan
                var can_serve_video = AdContext.Default.TryReserve(VideoAds.stt_rewarded_scan);
                ConfirmationScanningPopupPanel.Open(results.rewards.loot, can_serve_video, OnWatchVideo);

                //Received the headset from new scan loot
                if (results.rewards.loot != null)
                {
                    // An event is sent for each matching loot entry, so duplicate entries send it
                    // more than once.
                    for (int i = 0; i < results.rewards.loot.Count; i++)
                    {
                        var loot = results.rewards.loot[i].symbol;
                        if (loot == "the_game_compon")
                        {
                            new CustomEvent("headset_received")
                                    .Category("the_game_easter_egg")
                                    .Send();
                        }
                    }
                }
            }
        }
        else
        {
            const string messageKey = "ScanFailedMessage.";
            ConfirmationPopupPanel.Build()
                .TTitle("ScanFailed")
                .TMessage(messageKey)
                .UseBigConfirm(true)
                .Show();
        }
    }
}
