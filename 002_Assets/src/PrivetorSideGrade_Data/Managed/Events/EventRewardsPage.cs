/*
 * Rewards page for an event, with two independent lists. One shows rank rewards (solo or squadron
 * brackets); the other shows threshold rewards (the player's own or the current phase's community
 * goals). Tab toggles drive SetRankMode and SetThresholdMode, which rebuild a list only when the
 * mode actually changes. Open resets both modes to solo and fills both lists, Close detaches their
 * sources, and Cleanup drops the event and clears the lists.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EventRewardsPage : MonoBehaviour
{
    public GameObject rewardsPage;
    public VirtualList.AbstractVirtualList rewardsListRoot;
    public VirtualList.AbstractVirtualList thresholdListRoot;

    [Header("Rank Rewards")]
    public Toggle soloRankTab;
    public Toggle squadronRankTab;

    [Header("Threshold Rewards")]
    public Toggle soloThresholdTab;
    public Toggle communityThresholdTab;
    public TextMeshProUGUI phaseText;


    private GameEvent _event;

    enum RankMode { Solo, Squadron };
    RankMode _rankMode;

    enum ThresholdMode { Solo, Community };
    ThresholdMode _thresholdMode;

    void Start()
    {
        // Attached once; the toggles report both selection and deselection, and the handlers act
        // only on selection.
        soloRankTab.onValueChanged.AddListener(OnSoloRankTab);
        squadronRankTab.onValueChanged.AddListener(OnSquadronRankTab);

        soloThresholdTab.onValueChanged.AddListener(OnSoloThresholdTab);
        communityThresholdTab.onValueChanged.AddListener(OnCommunityThresholdTab);
    }

    public void Open(GameEvent gameEvent)
    {
        _event = gameEvent;

        rewardsPage.SetActive(true);

        // rank rewards
        _rankMode = RankMode.Solo;
        // The mode is set to solo before the toggle is switched on, so the toggle's callback sees
        // no mode change and FetchRankRewards runs just once, below.
        squadronRankTab.gameObject.SetActive(_event.HasSquadrons);
        soloRankTab.isOn = true;
        FetchRankRewards();

        // threshold rewards
        GameEvent.Phase phase = _event.CurrentPhase();
        // Community goals are offered only when a current phase exists and has goal rewards.
        bool hasGoalRewards = phase != null && phase.HasGoalRewards;

        communityThresholdTab.gameObject.SetActive(hasGoalRewards);

        // As with rank mode, setting the mode before the toggle keeps the threshold list from
        // being built twice.
        _thresholdMode = ThresholdMode.Solo;
        soloThresholdTab.isOn = true;
        UpdateThresholdRewards();
    }

    public void Close()
    {
        rewardsPage.SetActive(false);
        rewardsListRoot.SetSource(null);
        thresholdListRoot.SetSource(null);
    }

    public void Cleanup()
    {
        _event = null;
        rewardsListRoot.Clear();
        thresholdListRoot.Clear();
    }

    void SetRankMode(RankMode mode)
    {
        if (_rankMode != mode)
        {
            _rankMode = mode;
            FetchRankRewards();
        }
    }

    void OnSoloRankTab(bool selected)
    {
        if (selected)
        {
            SetRankMode(RankMode.Solo);
        }
    }

    void OnSquadronRankTab(bool selected)
    {
        if (selected)
        {
            SetRankMode(RankMode.Squadron);
        }
    }

    void FetchRankRewards()
    {
        // Detaches the old source first, because the new one arrives through a callback and is
        // then centered on index 0.
        rewardsListRoot.SetSource(null);

        if (_rankMode == RankMode.Solo)
        {
            _event.CreateRankBracketSource(delegate (VirtualList.IListSource source)
            {
                rewardsListRoot.SetSourceAndCenterOn(source, 0);
            });
        }
        else if (_rankMode == RankMode.Squadron)
        {
            _event.CreateSquadronRankBracketSource(delegate (VirtualList.IListSource source)
            {
                rewardsListRoot.SetSourceAndCenterOn(source, 0);
            });
        }
    }

    void SetThresholdMode(ThresholdMode mode)
    {
        if (_thresholdMode != mode)
        {
            _thresholdMode = mode;
            UpdateThresholdRewards();
        }
    }

    void OnSoloThresholdTab(bool selected)
    {
        if (selected)
        {
            SetThresholdMode(ThresholdMode.Solo);
        }
    }

    void OnCommunityThresholdTab(bool selected)
    {
        if (selected)
        {
            SetThresholdMode(ThresholdMode.Community);
        }
    }

    void UpdateThresholdRewards()
    {
        thresholdListRoot.SetSource(null);
        if (_thresholdMode == ThresholdMode.Solo)
        {
            // Solo threshold rewards have no phase label.
            phaseText.text = null;
            GameEvent.ThresholdRewardSource source = _event.CreateThresholdRewardSource();
            // Centers the list on the index the source itself reports as interesting.
            thresholdListRoot.SetSourceAndCenterOn(source, source.FindInterestingIndex());
        }
        else if (_thresholdMode == ThresholdMode.Community)
        {
            GameEvent.Phase phase = _event.CurrentPhase();
            // With no current phase the list stays empty and phaseText keeps its previous text.
            if (phase != null)
            {
                // opened_phase is shown plus one, e.g. 0 with three phases reads as phase 1 of 3.
                phaseText.text = LanguageManager.Get("EventPhaseNum", _event.opened_phase + 1, _event.phases.Count);
                GameEvent.ThresholdRewardSource source = phase.CreateThresholdRewardSource();
                thresholdListRoot.SetSourceAndCenterOn(source, source.FindInterestingIndex());
            }
        }
    }
}
