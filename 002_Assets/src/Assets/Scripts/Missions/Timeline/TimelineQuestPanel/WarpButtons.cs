/*
 * Drives the warp buttons for a replayable quest at one mastery level: single warp, warp by video
 * ad, and a multi warp of up to ten. Show works out the multi factor from current energy and
 * refreshes each button's state, label and cost. A click goes through a purchase popup, or an ad
 * for the video button, then a server warp request with the UI locked; the reply unlocks the UI,
 * fires _onWarp and shows the rewards panel, optionally wrapped by _aroundWarp.
 */
using JalvoLio.Ads;
using UnityEngine;
using UnityEngine.Events;

public class WarpButtons : MonoBehaviour
{
    public BuyButton warpBtn;
    public BuyButton warpVideoBtn;
    public BuyButton warpMultiBtn;
    public TMPro.TextMeshProUGUI warpUnlockTxt;
    public GameObject warpInfo;

    [HideInInspector]
    public Timeline.ReplayableQuest _quest;

    public Quest.MasteryLevel _masteryLevel;
    public TimelineQuestItem.QuestState _state;
    public System.Action _onWarp;
    public System.Action _onWarpComplete;
    /// <summary>
    /// When set, it receives the action that shows the rewards panel and decides when to run it;
    /// otherwise that action runs at once.
    /// </summary>
    public System.Action<System.Action> _aroundWarp;

    /// <summary>
    /// Set by Show and used both for the multi label and for the amount charged, so it reflects
    /// energy as of the last Show.
    /// </summary>
    int _warpMultiFactor;

    void Start()
    {
        warpBtn.button.onClick.AddListener(OnWarp);
        warpVideoBtn.button.onClick.AddListener(OnWarpVideo);
        warpMultiBtn.button.onClick.AddListener(OnWarpMulti);
    }

    public QuestMastery Mastery
    {
        get
        {
            // The mastery level's integer value indexes the quest's masteryLevels array.
            return _quest.masteryLevels[(int)_masteryLevel];
        }
    }

    public void Show()
    {
        FindMaxWarpFactor();
        UpdateWarpButtons();

        if (warpUnlockTxt != null)
        {
            warpUnlockTxt.text = _state != TimelineQuestItem.QuestState.locked ? LanguageManager.Get("UnlockWarp") : LanguageManager.Get("QuestLockedMission");
        }
    }

    void FindMaxWarpFactor()
    {
        // Warps current energy pays for, kept within 1 to 10: 95 energy at cost 8 gives 11,
        // clamped to 10; 5 energy gives 0, raised to 1. Max(1, ...) keeps a zero cost from
        // dividing by zero.
        _warpMultiFactor = Mathf.Clamp(Account.Instance.GetCurrency(Currency.Energy) / Mathf.Max(1, CalculateEnergyCost()), 1, 10);
    }

    int CalculateEnergyCost()
    {
        return Mastery.EnergyCostWithDiscount;
    }

    int CalculateNormalEnergyCost()
    {
        return Mastery.EnergyCostWithoutDiscount;
    }

    public void UpdateWarpButtons()
    {
        if (_quest == null)
        {
            return;
        }

        bool allowWarp = _quest.AllowWarp;
        // Mastery warps need the level fully complete and the quest to allow warping.
        bool allowMastery = Mastery.progress.NormPercentComplete >= 1f && allowWarp;

        bool isCadetChallenge = _quest.GetMission().IsCadetChallenge;

        bool vipUnlocked = Account.Instance.VIPUnlocked("warp_1");
        // Multi warp is never offered on cadet challenges, even with the VIP unlock.
        bool vip10Unlocked = Account.Instance.VIPUnlocked("warp_10") && !isCadetChallenge;

        // Cadet challenges show a cost of 1, matching the single ticket Warp charges.
        int normalEnergyCost = isCadetChallenge ? 1 : CalculateNormalEnergyCost();
        int energyCost = isCadetChallenge ? 1 : CalculateEnergyCost();

        if (warpUnlockTxt != null)
        {
            // The unlock hint shows only while warping is allowed but this level isn't complete.
            warpUnlockTxt.gameObject.SetActive(!allowMastery && allowWarp);
        }

        if (warpInfo != null)
        {
            warpInfo.SetActive(allowWarp && !vipUnlocked);
        }

        warpBtn.button.interactable = allowMastery && vipUnlocked;
        warpMultiBtn.button.interactable = allowMastery && vip10Unlocked;
        StimPack stimpack = Account.Instance.character.stimpack;
        ImageRef cost = isCadetChallenge ? new ImageRef("cadet_icon") : new ImageRef("energy_icon");

        // No warp allowed gives a bare label; with VIP the cost is shown, in the animated form
        // with normal and discounted costs while a stimpack is active; otherwise the VIP level
        // needed.
        if (!allowWarp)
        {
            warpBtn.SetManual(LanguageManager.Get("WarpX", 1));
        }
        else if (vipUnlocked)
        {
            if (allowMastery && stimpack != null && stimpack.IsActive)
            {
                warpBtn.SetAnimated(LanguageManager.Get("WarpX", 1), normalEnergyCost.ToString(), energyCost.ToString(), cost);
            }
            else
            {
                warpBtn.SetManual(LanguageManager.Get("WarpX", 1), energyCost, cost, isCadetChallenge ? LanguageManager.Get("CadetTicketsShort") : string.Empty);
            }
        }
        else
        {
            int warpLevel = ConfigFromServer.Instance.vip.LevelForUnlock("warp_1");
            warpBtn.SetManual(LanguageManager.Get("WarpX", 1), LanguageManager.Get("VipRequiresX", warpLevel), cost);
        }

        VideoAds videoAdType = _quest.GetMission().IsCadetChallenge ? VideoAds.stt_cadet_warp : VideoAds.stt_rewarded_warp;

        // Hidden unless the level is complete and an ad of the matching type could be reserved
        // now.
        bool areWarpsAvailable = allowMastery && AdContext.Default.CouldReserve(videoAdType);

        warpVideoBtn.gameObject.SetActive(areWarpsAvailable);

        if (areWarpsAvailable)
        {
            ImageRef cost2 = new ImageRef("video_icon");

            warpVideoBtn.SetManual(LanguageManager.Get("WarpX", 1), LanguageManager.Get("WarpWatchVideo"), cost2);
        }

        if (!allowWarp)
        {
            warpMultiBtn.SetManual(LanguageManager.Get("WarpMaxX", _warpMultiFactor));
        }
        else if (vip10Unlocked)
        {
            if (allowMastery && stimpack != null && stimpack.IsActive)
            {
                // Both costs scale by the factor, e.g. normal 8 and discounted 6 at factor 4 show
                // 32 and 24.
                warpMultiBtn.SetAnimated(LanguageManager.Get("WarpMaxX", _warpMultiFactor), (normalEnergyCost * _warpMultiFactor).ToString(), (energyCost * _warpMultiFactor).ToString(), cost);
            }
            else
            {
                warpMultiBtn.SetManual(LanguageManager.Get("WarpMaxX", _warpMultiFactor), (energyCost * _warpMultiFactor).ToString(), cost);
            }
        }
        else
        {
            int warpTenLevel = ConfigFromServer.Instance.vip.LevelForUnlock("warp_10");
            // Cadet challenges get no VIP text, since vip10Unlocked is always false for them.
            warpMultiBtn.SetManual(LanguageManager.Get("WarpMaxX", _warpMultiFactor), isCadetChallenge ? string.Empty : LanguageManager.Get("VipRequiresX", warpTenLevel), cost);
        }
    }

    void OnWarp()
    {
        Warp(1);
    }

    void OnWarpVideo() 
    {
        VideoAds videoAdType = _quest.GetMission().IsCadetChallenge ? VideoAds.stt_cadet_warp : VideoAds.stt_rewarded_warp;

        // The UI locks only if the ad started; HandleVideoResult unlocks it on an unfinished ad,
        // or the warp reply does.
        if (AdContext.Default.TryWatch(videoAdType,  HandleVideoResult))
        {
            UIMgr.Instance.IsUILocked = true;
        }    
    }

    void OnWarpMulti()
    {
        Warp(_warpMultiFactor);
    }

    void Warp(int factor)
    {
        bool isCadetChallenge = _quest.GetMission().IsCadetChallenge;
        // Cadet challenges cost one ticket whatever the factor; otherwise energy is the factor
        // times the discounted cost, e.g. 4 × 6 = 24.
        Cost cost = isCadetChallenge ? new Cost(1, Currency.CadetTickets) : new Cost(factor * CalculateEnergyCost(), Currency.Energy);

        PurchasePopupPanel.Build().Cost(cost).OnCompletion(() => { CompleteWarp(factor); }).Show();
    }

    private void HandleVideoResult(bool completed)
    {
        if (completed)
        {
            // No factor is sent for an ad warp, so WarpCallback passes its default of -1 to the
            // rewards panel.
            MissionMessages.WarpWithAd(_quest.id, (int) _masteryLevel, (response) => { WarpCallback(response); },  ErrorPanel.DoStandardErrorUnlockUI);
        }
        else
        {
            UIMgr.Instance.IsUILocked = false;
        }
    }

    void CompleteWarp(int factor)
    {
        // Stays locked until WarpCallback runs.
        UIMgr.Instance.IsUILocked = true;

        MissionMessages.Warp(_quest.id, (int)_masteryLevel, factor, (response) => { WarpCallback(response, factor ); }, ErrorPanel.DoStandardErrorUnlockUI);
    }

    void WarpCallback(NetMsg.Response response, int factor = -1)
    {
        UIMgr.Instance.IsUILocked = false;

        if (_onWarp != null)
        {
            _onWarp();
        }

        Rewards.EphemeralQuestResponse rewards = new Rewards.EphemeralQuestResponse();
        response.DeserializeInto(rewards);

        // Captured now so the rewards panel and its re-warp use this warp's values even if the
        // fields change before the delayed action runs.
        var backup_quest = _quest;
        var backup_masteryLevel = _masteryLevel;
        var backup_state = _state;
        var backup_onWarp = _onWarpComplete;

        System.Action actWarpCompletes = () => {
            RewardsPanel.Build().Factor(factor).QuestId(_quest.id).Success(true).Rewards(rewards.rewards).LevelRewards(rewards.levelUpRewards).FromQuestType(backup_quest.questType).ReWarp(backup_quest, backup_masteryLevel, backup_state, backup_onWarp).OnConfirm(() => { if (backup_onWarp != null) { backup_onWarp(); } if (_quest.GetMission().IsCadetChallenge) { UIMgr.Instance.ReturnToHUD(); } }).Show();
        };

        if (_aroundWarp != null)
        {
            _aroundWarp(actWarpCompletes);
        }
        else 
        {
            actWarpCompletes();
        }
    }
}
