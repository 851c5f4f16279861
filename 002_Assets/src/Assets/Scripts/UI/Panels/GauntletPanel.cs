/*
 * Runs the full-screen gauntlet screen. On entry it wires the button listeners, locks the UI,
 * hides every sub-state and asks Gauntlet.UpdateGauntlet for fresh status; the ProcessStatus
 * callback then unlocks the UI and shows the sub-state that matches the active gauntlet's state. A
 * coroutine ticks once a second to refresh the join or end countdowns, and when a timer completes
 * it asks the gauntlet to reset, whose callback rebuilds the panel by running OnExit and then
 * OnEnter. While the gauntlet waits for permission, the player fills crew slots through
 * SelectCrewPanel, and once every slot holds crew the enter button sends their ids to the server.
 * The panel also acts as the leaderboard list's source, and OnExit removes the listeners and the
 * coroutine so that repeated entries do not stack handlers.
 */
using System;
using System.Collections;

using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;


public class GauntletPanel : UIPanel, VirtualList.IListSource, VirtualList.IPrefabSource
{
    public GauntletSkillCount gSC;
    public GauntletInfoState infoStateSubPanel;
    public AudioClip gauntletMusic;
    public AudioClip joinVoiceSFX;
    public AudioClip joinSFX;
    public Button btnClose;
    public Button btnSelectCrew;
    public Button btnEnterGauntlet;
    public Button btnBack;
    public Button btnCloseJoinMoment;
    public Button btnGoToOpponents;
    public Button btnInfo;
    public Button btnInfoBack;
    public TextMeshProUGUI currentRank;
    public TextMeshProUGUI currentScore;
    public TextMeshProUGUI currentWinStreak;
    public TextMeshProUGUI winsLeft;
    public TextMeshProUGUI timeToJoinTxt;
    public TextMeshProUGUI timeLeftTxt;
    public SkillDisplay featuredSkill;
    public TextMeshProUGUI[] featuredTraits;
    public SkillDisplay featuredSkillInfo;
    public TextMeshProUGUI[] featuredTraitsInfo;
    public GameObject infoState;
    public GameObject selectState;
    public GameObject landingState;
    public GameObject joinMomentState;
    public GameObject rewardState;
    public GameObject waitingState;
    public GameObject infoBg;
    public GameObject timeLeftObj;
    public GameObject footerObject;
    public GameObject currentGauntletActive;
    public GameObject currentGauntletInactive;
    public Mask infoMask;
    public GameObject startInfo;
    public GauntletCrewPrefab[] gauntletCrew;
    public SelectCrewPanel selectCrewPanel;
    public GauntletDefendInfo dInfo;
    public VirtualList.VirtualVerticalList leaderboardList;
    public ItemDisplay streakRewardPreview;
    public WebSprite backgroundImg;
    public Toggle ShowTop10;
    /// <summary>
    /// Handle to the once-a-second timer coroutine. OnEnter overwrites it and OnExit stops it, so
    /// OnExit has to run before the next OnEnter, which ResetPanel guarantees.
    /// </summary>
    Coroutine _refreshCoroutine;

    public override UIMgr.LayerNames Layer
    {
        get { return UIMgr.LayerNames.Fullscreen; }
    }

    /// <summary>
    /// Crew slot index whose button opened the selection panel. ShowSelectionPanel writes it and
    /// SelectCrew reads it to know which slot receives the chosen crew.
    /// </summary>
    int lastClickedSlot;

    /// <summary>
    /// Adds listeners that OnExit later removes with RemoveAllListeners. Each OnEnter must
    /// therefore be paired with an OnExit, or every button would fire its handler more than once.
    /// </summary>
    protected override void OnEnter()
    {
        btnClose.onClick.AddListener(delegate { Close(); });
        btnSelectCrew.onClick.AddListener(delegate { ShowSelectState(); });
        btnEnterGauntlet.onClick.AddListener(delegate { JoinGauntlet(); });
        btnBack.onClick.AddListener(delegate { ShowInfoState(); });
        dInfo.dButton.onClick.AddListener(delegate { DInfoClose(); } );
        streakRewardPreview.btn.onClick.AddListener(delegate { ShowRewardPreview(); });
        btnInfo.onClick.AddListener(delegate { ShowInfoRules(); });
        btnInfoBack.onClick.AddListener(delegate { HideInfoRules(); });
        ShowTop10.onValueChanged.AddListener(delegate { UpdateLeaderBoard(); });

        // Stays locked until ProcessStatus runs, which blocks input while the status request is
        // outstanding.
        UIMgr.Instance.IsUILocked = true;
        btnCloseJoinMoment.onClick.AddListener(delegate { CloseJoinMoment(); } );
        btnGoToOpponents.onClick.AddListener(delegate { GoToOpponentPanel(); });

        base.OnEnter();
        // Every sub-state starts hidden, and ProcessStatus turns on only the ones that fit the
        // gauntlet's current state.
        selectState.SetActive(false);
        btnEnterGauntlet.gameObject.SetActive(false);
        joinMomentState.SetActive(false);
        landingState.SetActive(false);
        infoState.SetActive(false);
        rewardState.SetActive(false);
        gSC.gameObject.SetActive(true);
        waitingState.SetActive(false);
        footerObject.SetActive(true);
        currentGauntletActive.SetActive(false);
        currentGauntletInactive.SetActive(false);
        infoBg.SetActive(false);
        btnInfo.gameObject.SetActive(false);
        backgroundImg.ImageRef = new ImageRef("gauntlet/gauntlet_bg");

        // The timer starts before the status request, so its first tick can already call
        // ActiveGauntlet. It tolerates a null gauntlet, while ProcessStatus does not.
        _refreshCoroutine = StartCoroutine(UpdateRefreshTimer());
        Gauntlet.UpdateGauntlet(ProcessStatus, true);
    }

    System.Collections.IEnumerator UpdateRefreshTimer()
    {
        // Update this stuff once a second
        while (true)
        {
            yield return Yielders.Seconds(1);
            _updateRefreshTimer();
        }
    }

    /// <summary>
    /// Reads the active gauntlet fresh on each tick. States other than waiting and started are
    /// ignored, so no countdown text changes in those states.
    /// </summary>
    private void _updateRefreshTimer()
    {
        var activeG = Account.Instance.character.ActiveGauntlet();
        if (activeG != null)
        {
            // Waiting and joining states
            if (activeG.state == GauntletState.WAITING_FOR_PERMISSION)
            {
                if (activeG.secondsToJoin.IsComplete)
                {
                    // Trigger the expire state so we move on
                    activeG.timerReset(TimerExpiredReturn, true);
                }

                // Live time countdown
                timeToJoinTxt.text = LanguageManager.Get("GauntletLeftToJoin") + " "+  activeG.secondsToJoin.FormatSecondsFromNow();
            }

            else if (activeG.state == GauntletState.STARTED)
            {
                // Either the gauntlet's end or the crew refresh running out triggers a reset,
                // which rebuilds the whole panel through TimerExpiredReturn.
                if (activeG.secondsToEnd.IsComplete || activeG.secondsToCrewRefresh.IsComplete)
                {
                    activeG.timerReset(TimerExpiredReturn, true);
                }
                timeLeftTxt.text = activeG.secondsToEnd.FormatSecondsFromNow();
            }

        }
    }
    /// <summary>
    /// Callback for timerReset. It unlocks the UI and rebuilds the panel, and OnEnter then locks
    /// the UI again until the new status arrives.
    /// </summary>
    public void TimerExpiredReturn()
    {
        UIMgr.Instance.IsUILocked = false;
        ResetPanel();
    }          

    /// <summary>
    /// The order matters: OnExit stops the coroutine and clears every listener before OnEnter adds
    /// them back, so one click still runs one handler.
    /// </summary>
    public void ResetPanel()
    {
        OnExit();
        OnEnter();
    }

    /// <summary>
    /// Status callback from Gauntlet.UpdateGauntlet. It refreshes the countdown text at once
    /// instead of waiting for the next tick, then dereferences the gauntlet state without a null
    /// check, so the active gauntlet must exist here.
    /// </summary>
    private void ProcessStatus()
    {
        _updateRefreshTimer();
        UIMgr.Instance.IsUILocked = false;

        Gauntlet gauntlet = Account.Instance.character.ActiveGauntlet();

        currentGauntletActive.SetActive(true);

        // Only this branch calls Draw, so crew slot listeners exist only while joining.
        // ResetSelectedCrew empties the slots, so each rebuild starts the selection from nothing.
        if (gauntlet.state == GauntletState.WAITING_FOR_PERMISSION)
        {
            Draw();
            infoStateSubPanel.Draw();
            infoState.SetActive(true);
            btnSelectCrew.gameObject.SetActive(true);
            UISoundMgr.PlayMusic(this.gauntletMusic, loop: true, clearPlaylist: true);
            btnInfo.gameObject.SetActive(false);
            timeToJoinTxt.gameObject.SetActive(true);
            timeLeftObj.SetActive(false);

            SetCurrentGauntletInfo();
            ResetSelectedCrew();
        }
        else if (gauntlet.state == GauntletState.UNSTARTED)
        {
            // The gauntlet exists but has not begun, so only the waiting view and the rules button
            // are shown.
            waitingState.SetActive(true);
            btnInfo.gameObject.SetActive(true);
            SetCurrentGauntletInfo();
            timeToJoinTxt.gameObject.SetActive(false);
            timeLeftObj.SetActive(false);
        }
        else if (gauntlet.state == GauntletState.STARTED)
        {
            landingState.SetActive(true);
            dInfo.gameObject.SetActive(false);
            // Rank, score and streak are shown from cached gauntlet values first.
            // PopulateLeaderboard overwrites rank and score once the leaderboard reply arrives.
            currentRank.text = gauntlet.rank.ToString();
            currentScore.text = gauntlet.score.ToString();
            currentWinStreak.text = gauntlet.consecutiveWins.ToString();
            UpdateLeaderBoard();
            btnInfo.gameObject.SetActive(true);
            timeToJoinTxt.gameObject.SetActive(false);
            timeLeftObj.SetActive(true);

            SetCurrentGauntletInfo();

            var config = ConfigFromServer.Instance;
            // Indexes contestData.traits and featuredTraitsInfo by the length of featuredTraits,
            // so both must have at least that many entries.
            for (var i = 0; i < featuredTraits.Length; i++)
            {
                string txt = config.NameForTrait(gauntlet.contestData.traits[i]);
                featuredTraits[i].text = txt;
                featuredTraitsInfo[i].text = txt;
            }
        }
        else if (gauntlet.state == GauntletState.ENDED)
        {
            // Both ended states hand the rank and score to the reward display. They differ only in
            // the flag passed and in the rewards music that starts here.
            GauntletRewardDisplay rewardDisplay = rewardState.GetComponent<GauntletRewardDisplay>();
            rewardDisplay.ReadyForClaim(this, gauntlet.rank, gauntlet.score, false);
            rewardState.SetActive(true);
            btnInfo.gameObject.SetActive(false);
            timeToJoinTxt.gameObject.SetActive(false);
            timeLeftObj.SetActive(false);
        }
        else if (gauntlet.state == GauntletState.ENDED_WITH_REWARDS)
        {
            GauntletRewardDisplay rewardDisplay = rewardState.GetComponent<GauntletRewardDisplay>();
            rewardDisplay.ReadyForClaim(this, gauntlet.rank, gauntlet.score, true);
            rewardState.SetActive(true);
            btnInfo.gameObject.SetActive(false);
            UISoundMgr.PlayMusic(rewardDisplay.rewardsMusic, loop: true, clearPlaylist: true);
            timeToJoinTxt.gameObject.SetActive(false);
            timeLeftObj.SetActive(false);
        }
        else if (gauntlet.state == GauntletState.UNAVAILABLE)
        {
            infoStateSubPanel.Draw();
            infoState.SetActive(true);
            btnSelectCrew.gameObject.SetActive(false);
            currentGauntletInactive.SetActive(true);
            btnInfo.gameObject.SetActive(false);
            currentGauntletActive.SetActive(false);
            timeToJoinTxt.gameObject.SetActive(false);
            timeLeftObj.SetActive(false);
        }
        else
        {
            // An unknown state still draws the info sub-panel but leaves it hidden, since nothing
            // here activates infoState.
            Debug.LogError("unhandled gauntlet state :" + gauntlet.state);
            infoStateSubPanel.Draw();
        }
        // This is some bizarre rendering hack required to make things show up right.
        infoMask.enabled = false;
        infoMask.enabled = true;
    }
    /// <summary>
    /// Called on entry to the started state and whenever the top-10 toggle changes. The toggle's
    /// value is passed to the request, and PopulateLeaderboard handles the reply.
    /// </summary>
    public void UpdateLeaderBoard()
    {
        var gauntlet = Account.Instance.character.ActiveGauntlet();
        if (gauntlet != null)
        {
            gauntlet.GetLeaderBoard(PopulateLeaderboard, ShowTop10.isOn);
        }
    }
    /// <summary>
    /// Waits one second, plays the sound and shows dInfo, then hides it through DInfoClose after
    /// three more seconds.
    /// </summary>
    private IEnumerator DInfoSequence()
    {
        yield return new WaitForSeconds(1f);
        UISoundMgr.PlayClip(dInfo.dInfoSFX);
        dInfo.gameObject.SetActive(true);
        yield return new WaitForSeconds(3f);
        DInfoClose();
    }

    public void DInfoClose()
    {
        dInfo.gameObject.SetActive(false);
        StopCoroutine(DInfoSequence());
    }
    /// <summary>
    /// Reuses the info sub-panel as a rules overlay with its backdrop and hides the crew select
    /// button. HideInfoRules turns the overlay and backdrop back off.
    /// </summary>
    public void ShowInfoRules()
    {
        infoStateSubPanel.Draw();
        infoState.SetActive(true);
        infoBg.SetActive(true);
        btnSelectCrew.gameObject.SetActive(false);
    }
    /// <summary>
    /// Needs a non-null active gauntlet. It writes the featured skill to both the main and the info
    /// displays, and sets the trait names in pairs, the same way ProcessStatus does for the started
    /// state.
    /// </summary>
    public void SetCurrentGauntletInfo()
    {
        var gauntlet = Account.Instance.character.ActiveGauntlet();
        featuredSkill.Set(gauntlet.contestData.featuredSkill);
        featuredSkillInfo.Set(gauntlet.contestData.featuredSkill);
        ConfigFromServer config = ConfigFromServer.Instance;
        for (var i = 0; i < featuredTraits.Length; i++)
        {
            string txt = config.NameForTrait(gauntlet.contestData.traits[i]);
            featuredTraits[i].text = txt;
            featuredTraitsInfo[i].text = txt;
        }
    }
    public void HideInfoRules()
    {
        infoState.SetActive(false);
        infoBg.SetActive(false);
    }
    /// <summary>
    /// Adds one click listener per slot. OnExit removes these, so Draw should run at most once per
    /// OnEnter.
    /// </summary>
    public void Draw()
    {
        for (var i = 0; i < gauntletCrew.Length; i++)
        {
            SetupCrewSlot(i);
        }
    }

    // We recieved the leaderboard for the current gauntlet
    private void PopulateLeaderboard()
    {
        var gauntlet = Account.Instance.character.ActiveGauntlet();

        // A reply can arrive after the gauntlet or its leaderboard is gone, so both null cases
        // return quietly.
        if (gauntlet == null)
        {
            return;
        }

        if (gauntlet.leaderboard == null)
        {
            return;
        }

        Leaderboard.LeaderboardEntry[] members = gauntlet.leaderboard.members;

        // This shouldnt happen.
        if (members.Length == 0)
        {
            Debug.LogError("Leaderboard had no members");
            return;
        }

        gauntlet.contestData.DrawStreakReward(streakRewardPreview, winsLeft, 0);
        // Registers this panel as the list source, so rows are read through Count and SetItem.
        leaderboardList.SetSource(this);
        // In a Unity ScrollRect, a normalized vertical position of 1 is the top, so every new
        // leaderboard opens at its first entry.
        leaderboardList.scrollRect.verticalNormalizedPosition = 1;
        currentRank.text = gauntlet.rank.ToString();
        currentScore.text = gauntlet.score.ToString();

    }

    /// <summary>
    /// Returns zero until a leaderboard has arrived, so the list shows no rows. It reads
    /// ActiveGauntlet without a null check, so a gauntlet must exist.
    /// </summary>
    public int Count 
    {
        get 
        {
            var gauntlet = Account.Instance.character.ActiveGauntlet();
            if (gauntlet.leaderboard == null)
            {
                return 0;
            }
            return gauntlet.leaderboard.members.Length;
        }
    }

    public GameObject PrefabAt(int index)
    {
        return null;
    }

    public void ShowRewardPreview()
    {
        ItemInfoPopup.ShowLootBoxes(LanguageManager.Get("temp"), LanguageManager.Get("temp"));
    }

    /// SetItem
    /// <summary>
    /// This is the VirtualScroll method used to populate prefabs with data
    /// as required for display. We use it to populate the leaderboard.
    /// </summary>
    public void SetItem(GameObject view, int index)
    {
        // Set up leaderboard list
        var gauntlet = Account.Instance.character.ActiveGauntlet();
        // The index is used directly on members, so it must stay below Count.
        Leaderboard.LeaderboardEntry[] members = gauntlet.leaderboard.members;
        Leaderboard.LeaderboardEntry entry = members[index];
        var prefab = view.GetComponent<EventRankListitem>();
        // The reward is looked up by the entry's rank, not its list position. With the top-10
        // toggle off, row 0 can therefore hold a rank far from 1.
        RankReward reward = gauntlet.contestData.GetRewardDescriptionForRank(entry.rank);
        prefab.itemDisplay.SetRarity(1, 1);
        prefab.SetRewardIcon(reward.LootBoxImageRef(), reward.quantity, ShowRewardPreview);
        prefab.avatar.SetFromLeaderboard(entry);
        prefab.playerName.text = entry.displayName;
        prefab.rank.text = entry.rank.ToString();
        prefab.eventPointsTxt.text = entry.score.ToString();
        // Set up colors
        if (entry.playerId == Account.Instance.character.id)
        {
            // The signed-in player's own row uses alpha 0.5 and every other row uses 0.2, so the
            // player's own entry stands out.
            prefab.listImage.color = new Color(1f, 1f, 1f, 0.5f);
        }
        else
        {
            prefab.listImage.color = new Color(1f, 1f, 1f, 0.2f);
        }
    }

    public void SetupCrewSlot(int i)
    {
       // Because i is a parameter, each delegate captures its own value, so clicking the slot
       // built with i = 2 calls ShowSelectionPanel(2).
       gauntletCrew[i].GetComponent<Button>().onClick.AddListener(delegate { ShowSelectionPanel(i); });
    }

    /// <summary>
    /// Filter for the selection panel that rejects crew already placed in any slot; empty slots are
    /// skipped. For example, with slots holding ids 7 and 12 and the rest empty, crew 12 gives
    /// false and crew 9 gives true.
    /// </summary>
    private bool ValidateCrew(Crew crew)
    {
        for (var i = 0; i < gauntletCrew.Length; i++)
        {
            if (gauntletCrew[i].crewCard.crew == null)
            {
                continue;
            }
            if (gauntletCrew[i].crewCard.crew.id == crew.id)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Returns true only when every slot holds crew, and it is also true for an empty slot array.
    /// SelectCrew uses it to decide when joining is allowed.
    /// </summary>
    public bool IsFull()
    {
        for (var i = 0; i < gauntletCrew.Length; i++)
        {
            if (gauntletCrew[i].crewCard.crew == null)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Clears each slot's crew and shows its unselected look, then passes the emptied slots to gSC.
    /// </summary>
    public void ResetSelectedCrew()
    {
        for (var i = 0; i < gauntletCrew.Length; i++)
        {
            gauntletCrew[i].crewCard.crew = null;
            gauntletCrew[i].unselected.SetActive(true);
            gauntletCrew[i].selected.SetActive(false);
        }
        gSC.SetCrew(gauntletCrew);
    }

    /// <summary>
    /// Copies ids in slot order. It reads every slot's crew, so it is valid only when IsFull holds,
    /// which the enter button's visibility ensures. With fewer than five slots, the remaining
    /// entries stay 0.
    /// </summary>
    private int[] GetCrewIds()
    {
        int[] ids = new int[5];
        for (var i = 0; i < gauntletCrew.Length; i++)
        {
            ids[i] = gauntletCrew[i].crewCard.crew.id;
        }
        return ids;
    }
    /// <summary>
    /// Card decorator for the selection panel. It writes the crew's contest traits as a
    /// comma-separated list and its crit chance with a percent sign, and it does nothing without a
    /// gauntlet or a card.
    /// </summary>
    private void DecorateCard(CrewCard card)
    {
        Gauntlet gauntlet = Account.Instance.character.ActiveGauntlet();
        if (gauntlet == null)
        {
            return;
        }

        if (card == null)
        {
            return;
        }

        card.traitTxt.text = String.Join(", ", gauntlet.contestData.GetTraitsOnCrew(card.crew));

        card.gameObject.GetComponent<GauntletCrewPrefab>().critChance.text = gauntlet.contestData.GetCritChance(card.crew) + "%";
    }

    /// <summary>
    /// Remembers the slot first so that the OnSelected callback knows where to place the crew. The
    /// panel is made visible and slid to anchor (0,0) over half a second before the builder fills
    /// it.
    /// </summary>
    public void ShowSelectionPanel(int i)
    {
        lastClickedSlot = i;
        selectCrewPanel.canvasGroup.alpha = 1;
        selectCrewPanel.GetComponent<RectTransform>().DOAnchorPos(new Vector2(0, 0), 0.5f);
        SelectCrewPanel.Build(selectCrewPanel)
           .CrewFilter(ValidateCrew)
           .CurrentCrew(null)
           .CurrentCrewIsSelected()
           .CrewSkillEvaluator(SelectCrewPanel.Builder.EvaluateSkillMaxProficiency)
           .CrewSorter(Crew.CompareByMaxRangeSum)
           .OnSelected(SelectCrew)
           .CardDecorator(DecorateCard)
           .ShowCloseButton()
           .Show();
    }

    /// <summary>
    /// Closes the selection panel, then fills slot lastClickedSlot with the crew's crit chance,
    /// featured-skill markers and trait labels. Afterwards it updates the enter button and gSC from
    /// the new slot contents.
    /// </summary>
    public void SelectCrew(Crew crew)
    {
        Gauntlet gauntlet = Account.Instance.character.ActiveGauntlet();
        GauntletCrewPrefab slot = gauntletCrew[lastClickedSlot];

        string[] traits = gauntlet.contestData.GetTraitsOnCrew(crew);

        selectCrewPanel.OnCloseClick();
        slot.selected.SetActive(true);
        slot.unselected.SetActive(false);

        slot.critChance.text = gauntlet.contestData.GetCritChance(crew) + "%";

        // Setup the hidden crewcard
        slot.gameObject.GetComponent<CrewCard>().crew = crew;

        slot.selectAnim.Play();

        // Each skill display index shares its position with a featured-skill marker, so the marker
        // at i is shown only when skill i is the contest's featured skill.
        for (var i = 0; i < slot.crewCard.skillDisplays.Length; i++)
        {
            if (slot.crewCard.skillDisplays[i].skill == gauntlet.contestData.featuredSkill)
            {
                slot.featuredSkillImg[i].gameObject.SetActive(true);
            }
            else
            {
                slot.featuredSkillImg[i].gameObject.SetActive(false);
            }
        }

        // Show or hide traits and set their names.
        for (var i = 0; i < slot.traits.Length; i++)
        {
            // Label positions past the crew's trait count hide their parent object. For example,
            // with two traits and three labels, labels 0 and 1 are shown and label 2's parent is
            // hidden.
            if (traits.Length <= i)
            {
                slot.traits[i].transform.parent.gameObject.SetActive(false);
            }
            else
            {
                slot.traits[i].transform.parent.gameObject.SetActive(true);
                slot.traits[i].text = traits[i];
            }
        }


        // The enter button appears only once every slot is filled, which keeps GetCrewIds from
        // reading an empty slot.
        if (IsFull())
        {
            btnEnterGauntlet.gameObject.SetActive(true);
        }
        else
        {
            btnEnterGauntlet.gameObject.SetActive(false);
        }

        startInfo.SetActive(!IsFull());

        gSC.gameObject.SetActive(true);
        gSC.SetCrew(gauntletCrew);

    }

    public void ShowSelectState()
    {
        selectState.SetActive(true);
        infoState.SetActive(false);
        footerObject.SetActive(false);
    }

    public void ShowInfoState()
    {
        selectState.SetActive(false);
        infoStateSubPanel.Draw();
        infoState.SetActive(true);
        footerObject.SetActive(true);
        selectCrewPanel.OnCloseClick();
    }

    /// <summary>
    /// Locks the UI until OnJoin runs, or until the standard error handler unlocks it when the
    /// request fails.
    /// </summary>
    public void JoinGauntlet()
    {
        UIMgr.Instance.IsUILocked = true;
        
        Gauntlet gauntlet = Account.Instance.character.ActiveGauntlet();
        GauntletMessages.EnterCrewContestGauntlet(gauntlet.gauntletId, GetCrewIds(), OnJoin, ErrorPanel.DoStandardErrorUnlockUI);
    }

    /// <summary>
    /// Unlocks the UI, starts the join music and voice, and swaps the selection view for the
    /// join-moment view.
    /// </summary>
    public void OnJoin(NetMsg.Response response)
    {
        UIMgr.Instance.IsUILocked = false;
        UISoundMgr.PlayMusic(this.joinSFX, loop: true, clearPlaylist: true);
        UISoundMgr.PlayClip(this.joinVoiceSFX);
        joinMomentState.SetActive(true);
        selectState.SetActive(false);
        
    }

    public void GoToOpponentPanel()
    {
        UIMgr.Instance.GotoPanel(typeof(GauntletOpponentsPanel));
    }
    /// <summary>
    /// Asks the server to refresh the opponent pool. Only CloseJoinMomentReturn, run after a
    /// successful reply, hides the join-moment view.
    /// </summary>
    public void CloseJoinMoment()
    {
        GauntletMessages.RefreshOpponentPoolAndReviveCrew(Account.Instance.character.ActiveGauntlet().gauntletId, false, CloseJoinMomentReturn, ErrorPanel.DoStandardErrorUnlockUI);
    }

    /// <summary>
    /// Shows the landing and footer views if the gauntlet has started, then rebuilds through
    /// ResetPanel. The OnEnter inside that rebuild hides the landing view again, so what is finally
    /// shown depends on the next ProcessStatus.
    /// </summary>
    public void CloseJoinMomentReturn(NetMsg.Response response)
    {
        Gauntlet gauntlet = Account.Instance.character.ActiveGauntlet();

        if (gauntlet.state == GauntletState.STARTED)
        {
            landingState.SetActive(true);
            footerObject.SetActive(true);
        }

        ResetPanel();
        joinMomentState.SetActive(false);
        
    }

    #region teardown
    protected override void OnExit()
    {

        var rewardDisplay = rewardState.GetComponent<GauntletRewardDisplay>();
        // Relies on OnEnter having set the coroutine handle before this runs.
        StopCoroutine(_refreshCoroutine);
        base.OnExit();
        UISoundMgr.StopMusic(this.gauntletMusic != null);
        UISoundMgr.StopMusic(this.joinSFX != null);
        UISoundMgr.StopMusic(rewardDisplay.rewardsMusic != null);

        infoStateSubPanel.Cleanup();
        // Clears every listener that OnEnter and Draw added, which keeps the OnExit-then-OnEnter
        // rebuild from duplicating handlers.
        btnClose.onClick.RemoveAllListeners();
        btnSelectCrew.onClick.RemoveAllListeners();
        btnEnterGauntlet.onClick.RemoveAllListeners();
        btnBack.onClick.RemoveAllListeners();
        btnGoToOpponents.onClick.RemoveAllListeners();
        btnCloseJoinMoment.onClick.RemoveAllListeners();
        dInfo.dButton.onClick.RemoveAllListeners();
        streakRewardPreview.btn.onClick.RemoveAllListeners();
        btnInfo.onClick.RemoveAllListeners();
        btnInfoBack.onClick.RemoveAllListeners();
        ShowTop10.onValueChanged.RemoveAllListeners();
        for (var i = 0; i < gauntletCrew.Length; i++)
        {
            gauntletCrew[i].GetComponent<Button>().onClick.RemoveAllListeners();
        }
    }
    #endregion
}
