/*
 * Shows the end-of-event summary for a game event and lets the player claim what it earned. Open
 * asks the server to prepare the resolution and deserializes the reply. If the event's quest is an
 * uncompleted narrative quest, that narrative plays first, then the panel opens with the result.
 * OnEnter builds one reward list from the final rank bracket, the squadron rank bracket when the
 * event has squadrons, and any unclaimed threshold rewards, and shows the winning faction.
 * Claiming runs threshold claims before rank claims, then closes the panel and reports the event
 * resolved.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class EventResolutionPanel : UIPanel
{
    public TMPro.TextMeshProUGUI endRankTxt;
    public Button closeBtn;
    public Button claimBtn;
    public CanvasGroup claimRewardGroup;
    public RewardScrollView rewardItems;

    public GameObject winnerContainer;
    public TMPro.TextMeshProUGUI winnerTxt;

    [Header("Squadrons")]
    public GameObject squadRoot;
    public GameObject squadNone;
    public GameObject squadWasRanked;
    public TMPro.TextMeshProUGUI noSquadReasonTxt;
    public TMPro.TextMeshProUGUI endRankSquadTxt;

    /// <summary>
    /// Rewards collected by OnEnter, in the order rank, squadron rank, unclaimed thresholds;
    /// AnimateSpecialRewards walks this array.
    /// </summary>
    Reward[] _rewards;
    /// <summary>
    /// _event and _result are set by OpenWithResult before Open is called, so OnEnter can read
    /// them.
    /// </summary>
    GameEvent _event;
    GameEvent.ResolutionResponse _result;

    public override UIMgr.LayerNames Layer { get { return UIMgr.LayerNames.Fullscreen; } }

    public static void Open(GameEvent gameEvent)
    {
        // The UI stays locked while the prepare request is pending; both the success callback and
        // DoStandardErrorUnlockUI release it.
        UIMgr.Instance.IsUILocked = true;
        EventMessages.PrepareForResolution(gameEvent.instance_id, (response) =>
        {
            var resolution = new GameEvent.ResolutionResponse();
            response.DeserializeInto(resolution);

            UIMgr.Instance.IsUILocked = false;
            // Only a quest that exists, is not Completed and is a NarrativeQuest delays the panel;
            // every other case falls through to opening it directly.
            if (gameEvent.quest != null && gameEvent.quest.status != Quest.Status.Completed)
            {
                if (gameEvent.quest is Quest.NarrativeQuest narrative)
                {
                    // The panel opens from the narrative's completion callback, so the story is
                    // shown before the results.
                    MissionResponsePanel.ShowNarrative(narrative, () => OpenWithResult(gameEvent, resolution));
                    return;
                }
            }
            OpenWithResult(gameEvent, resolution);
        }, ErrorPanel.DoStandardErrorUnlockUI);
    }

    static void OpenWithResult(GameEvent gameEvent, GameEvent.ResolutionResponse result)
    {
        // Fields are assigned before Open so OnEnter sees this event's data.
        UIMgr.Instance.EnsurePanel<EventResolutionPanel>(panel =>
        {
            panel._event = gameEvent;
            panel._result = result;
            panel.Open();
        });
    }

    void Start()
    {
        closeBtn.onClick.AddListener(Close);
        claimBtn.onClick.AddListener(OnClaim);
    }

    protected override void OnEnter()
    {
        var rewards = new List<Reward>();

        // Main ranks
        var endRank = _result.final_rank;

        endRankTxt.text = endRank.ToString();
        // A null result from RewardsForRank adds nothing to the list.
        var rankRewards = _event.rankBrackets.RewardsForRank(endRank);
        if (rankRewards != null)
        {
            rewards.AddRange(rankRewards);
        }

        // Squads

        squadRoot.SetActive(_event.HasSquadrons);
        if (_event.HasSquadrons)
        {
            // A squad rank of 0 or less counts as unranked: the "none" view and a reason are
            // shown, and no squadron rewards are added.
            bool wasRanked = _result.final_squad_rank > 0;
            squadNone.SetActive(!wasRanked);
            squadWasRanked.SetActive(wasRanked);
            if (_result.final_squad_rank > 0)
            {
                endRankSquadTxt.text = _result.final_squad_rank.ToString();
                var squadRankRewards = _event.squadronRankBrackets.RewardsForRank(_result.final_squad_rank);
                if (squadRankRewards != null)
                {
                    rewards.AddRange(squadRankRewards);
                }
            }
            else
            {
                // The server's reason is preferred; the localized default is used only when it is
                // null.
                noSquadReasonTxt.text = _result.no_squad_reason ?? LanguageManager.Get("SquadronEventNoRank");
            }
        }

        // Thresholds

        var unclaimed = _event.AllUnclaimedRewards();
        if (unclaimed.Count > 0)
        {
            rewards.AddRange(unclaimed);
        }

        _rewards = rewards.ToArray();
        // Initial rewards... just dump them all
        rewardItems.Set(_rewards, true);

        // If no faction matches the winning id, the winner row is hidden.
        var winner = Account.Instance.character.FindFactionById(_result.winning_faction_id);
        winnerContainer.SetActive(winner != null);
        if (winner != null)
        {
            winnerTxt.text = winner.name;
        }

        StartCoroutine(AnimateSpecialRewards());
    }

    /// <summary>
    /// Waits one second, then steps through the rewards. Each reward takes 0.2 s, and a crew or
    /// ship reward also shows a popup and adds 2 s. For example, a crew reward followed by one
    /// other reward takes 1 + 2.2 + 0.2 = 3.4 s.
    /// </summary>
    IEnumerator AnimateSpecialRewards()
    {
        yield return new WaitForSeconds(1.0f);

        if (_rewards != null)
        {
            Vector3 startPos = new Vector3(0, 0, 0);
            Vector3 exitPos = new Vector3(0, 0, 0);
            for (int i = 0; i < _rewards.Length; ++i)
            {
                float waitTime = 0.2f;

                Reward rewardItem = _rewards[i];
                if (rewardItem.type == Reward.Type.crew ||
                    rewardItem.type == Reward.Type.ship)
                {
                    SpecialRewardPopup.Get().ShowReward(rewardItem, startPos, exitPos, 1.0f);
                    waitTime += 2.0f;
                }

                yield return new WaitForSeconds(waitTime);
            }
        }
    }

    /// <summary>
    /// Claims run in sequence. Threshold rewards are claimed first if any are unclaimed, and rank
    /// rewards are claimed from that request's success callback.
    /// </summary>
    void OnClaim()
    {
        var unclaimed = _event.AllUnclaimedRewards();
        if (unclaimed.Count > 0)
        {
            // We should claim any unclaimed thresholds first...
            UIMgr.Instance.IsUILocked = true;
            // The lock stays on here. ClaimRankedRewards locks again and unlocks only when the
            // rank claim succeeds. An error in either request unlocks through
            // DoStandardErrorUnlockUI.
            EventMessages.ClaimThresholdRewards(_event.instance_id, response =>
            {
                ClaimRankedRewards();
            }, ErrorPanel.DoStandardErrorUnlockUI);
        }
        else
        {
            ClaimRankedRewards();
        }
    }

    void ClaimRankedRewards()
    {
        UIMgr.Instance.IsUILocked = true;
        EventMessages.ClaimRankRewards(_event.instance_id, response =>
        {
            UIMgr.Instance.IsUILocked = false;
            Close();
            // The resolved-event notice is dispatched only after the panel has closed.
            Account.Instance.character.DispatchGameEventResolved(_event);
        }, ErrorPanel.DoStandardErrorUnlockUI);
    }
}
