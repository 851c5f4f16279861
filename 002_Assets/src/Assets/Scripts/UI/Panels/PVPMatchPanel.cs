/*
 * Match screen for one PVP division. It fetches opponents from the server, shows them a page at a
 * time (one page fills opponentItems), and starts a battle after a one-ticket purchase. The
 * fetched list outlives the panel and is reused on re-entry when the division is the same and the
 * list has not gone stale. While the panel is open, a once-per-second tick from Notification
 * refreshes the cooldown text, asks for opponents when needed and picks the overlay for PVP
 * downtime, first place, ticket cooldown or normal play. Starting a battle sends a request, plays
 * the preview animation and locks the UI. A coroutine then waits for the animation, preloads the
 * battle and the battle panel, and opens it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TelveVia;
using DG.Tweening;
using TalreRia;
using ShipBattle;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PVPMatchPanel : UIPanel
{
    /// <summary>
    /// Hint strings are keyed "hintString0" through "hintString9"; the int Random.Range excludes
    /// its upper bound.
    /// </summary>
    private const int HINT_COUNT = 10;
    public override UIMgr.LayerNames Layer
    {
        get { return UIMgr.LayerNames.Fullscreen; }
    }

    public Button refreshBtn;
    public Button closeBtn;
    public Button backBtn;
    public Button battleStationsBtn;
    public Button divisionsBtn;
    public BuyButton[] fightBtns;
    public WebSprite tierIcon;
    public TextMeshProUGUI tierName;
    public WebSprite loadingImg;
    public TextMeshProUGUI loadingTxt;
    public GameObject emptySetupObj;
    public PVPShipInfo playerInfo;
    public PvpOpponentItem[] opponentItems;
    public TopHudBar topHUDBar;
    public LoadingServerPrefab serverLoadingObj;
    public CanvasGroup firstPlaceCanvas;
    public CanvasGroup attemptGrp;
    public TextMeshProUGUI attemptTimeTxt;
    public CanvasGroup downTimeCanvas;
    public WebSprite infoCrewImg;
    public GameObject infoCrewObj;
    public CanvasGroup opponentCanvas;
    public GameObject selectOpponentObj;
    public Animation ani;
    public AudioClip redAlertSound;

    public AudioClip[] battleMusic;

    /// <summary>
    /// Crew art shown in infoCrewImg for the first-place, battle-cooldown and PVP-downtime
    /// overlays.
    /// </summary>
    private static readonly ImageRef FIRST_PLACE_IMG = new ImageRef("/crew_full_body/cm_picardcaptain_full");
    private static readonly ImageRef BATTLE_TIMEOUT_IMG = new ImageRef("/crew_full_body/cm_worfdefiant_full");
    private static readonly ImageRef REWARD_TIMEOUT_IMG = new ImageRef("/crew_full_body/cm_phloxsamples_full");
    private static readonly ImageRef LOADING_IMG = new ImageRef("/ship_battles/pvp_battle_img");

    /// <summary>
    /// Offset into _pvpOpponents of the first opponent shown; one page spans opponentItems.Length
    /// entries.
    /// </summary>
    private int _opponentIndex;
    private Pvp.Division _division;
    private Pvp.InflatedShipSetup _setup;
    /// <summary>
    /// Division from the last exit, used in OnEnter to decide whether the cached opponents still
    /// apply.
    /// </summary>
    private Pvp.Division _lastDivision;

    private Battle _battle;
    private Pvp.Opponent[] _pvpOpponents;
    private Character.Tickets _pvpTickets;
    private Pvp.RewardTimer _pvpTimer;
    /// <summary>
    /// Keeps the per-second tick from starting a second opponents request while one is in flight.
    /// </summary>
    private bool _fetchingOpponents;
    /// <summary>
    /// Deadline in realtimeSinceStartup seconds; at its default 0, any positive time counts as
    /// stale.
    /// </summary>
    private float _opponentsStaleAfter;

    public static void Open(Pvp.Division division) {
        if (division == null) {
            Debug.LogError("cannot open match panel for null division");
            return;
        }
        UIMgr.Instance.EnsurePanel<PVPMatchPanel>(panel => {
            panel._division = division;
            panel.Open();
        });
    }

    private void Start()
    {
        if (closeBtn != null) {
            closeBtn.onClick.AddListener(Close);
        }

        backBtn.onClick.AddListener(() => {
            UIMgr.Instance.GotoPanel(typeof(PvpDivisionsPanel));
            Close();
        });

        divisionsBtn.onClick.AddListener(() => {
            UIMgr.Instance.GotoPanel(typeof(PvpDivisionsPanel));
            Close();
        });

        battleStationsBtn.onClick.AddListener(() => {
            PVPBattleStationsPanel.Open(_division);
            Close();
        });

        refreshBtn.onClick.AddListener(OnNextOpponentClick);

        // Copying i into index gives each listener its own value; capturing i itself would see the
        // loop's final value.
        for (int i = 0; i < fightBtns.Length; i++) {
            fightBtns[i].Set(LanguageManager.Get("shipBattleStartBtn"), new Cost(1, Currency.PvpTickets));
            int index = i;
            fightBtns[i].button.onClick.AddListener(() => OnOpponentClick(index));
        }
    }

    protected override void OnEnter()
    {
        SetHintText();

        loadingImg.ImageRef = LOADING_IMG;

        SectorMapPanel.instance.open = false;

        // The cache is dropped for a different division or an expired list; _opponentIndex is not
        // reset here, but with a null array GetOpponent returns null anyway.
        if (_lastDivision != _division || OpponentsAreStale())
        {
            _pvpOpponents = null;
        }

        Character character = Account.Instance.character;
        _pvpTickets = character.pvpTickets;
        _pvpTimer = character.pvpTimer;

        tierIcon.ImageRef = _division.GetDivisionImage();
        tierName.text = _division.name;


        topHUDBar.Open(true);

        refreshBtn.interactable = true;

        ResetAnimation();

        UpdateOpponents();
        
        UpdatePlayerRank();

        // With no saved setup the placeholder shows and _setup stays null from OnExit, so
        // HasFullBattleStations returns false.
        emptySetupObj.SetActive(_division.setup == null);
        if (_division.setup != null) {
            _setup = _division.setup.Inflate(character);
            playerInfo.Set(_setup);
        }

        // Fetches only when the current page's first slot is empty, PVP is allowed and the ticket
        // cooldown is over.
        if (ShouldRefreshOpponents())
        {
            Refresh();
        }

        UpdateRefreshTimer();

        if (Notification.exists)
        {
            // Must stay paired with the unsubscribe in OnExit, or the tick would keep driving a
            // closed panel.
            Notification.instance.EverySecond += UpdateRefreshTimer;
        }

        // Also removed in OnExit, before _division is cleared.
        _division.RankChanged += UpdatePlayerRank;
    }

    protected override void OnExit()
    {
        loadingImg.ImageRef = null;

        if (Notification.exists)
        {
            Notification.instance.EverySecond -= UpdateRefreshTimer;
        }

        topHUDBar.Close();
        if (_division != null) {
            _division.RankChanged -= UpdatePlayerRank;
        }

        emptySetupObj.SetActive(false);
        playerInfo.Clear();
        downTimeCanvas.SetVisible(false);
        firstPlaceCanvas.SetVisible(false);
        infoCrewImg.ImageRef = null;
        infoCrewObj.SetActive(false);

        serverLoadingObj.Stop();
        serverLoadingObj.gameObject.SetActive(false);

        for (int i = 0; i < opponentItems.Length; ++i) {
            opponentItems[i].SetPvp(null);
        }

        ani.Stop();

        _pvpTimer = null;
        _pvpTickets = null;
        // Copied before _division is cleared so the next OnEnter can compare divisions.
        _lastDivision = _division;
        _setup = null;
        _division = null;

        _fetchingOpponents = false;
    }

    private bool IsValidTimeForOpponents() {
        return !_pvpTickets.spendIn.IsIncomplete && _pvpTimer.pvpAllowed;
    }

    private bool OpponentsAreStale() {
        return Time.realtimeSinceStartup > _opponentsStaleAfter;
    }

    /// <summary>
    /// Looks only at the first slot of the current page.
    /// </summary>
    private bool NeedOpponents() {
        return GetOpponent(_opponentIndex) == null;
    }

    private bool ShouldRefreshOpponents()
    {
        return NeedOpponents() && IsValidTimeForOpponents();
    }

    private void UpdateOpponents()
    {
        bool anyOpponents = false;
        for (int i = 0; i < opponentItems.Length; ++i) {
            Pvp.Opponent opponent = GetOpponent(_opponentIndex + i);
            opponentItems[i].SetPvp(opponent);
            anyOpponents |= (opponent != null);
        }
        // The spinner shows only when no opponent is visible, a fetch is possible and the player
        // is not rank 1.
        bool showSpinner = (!anyOpponents && IsValidTimeForOpponents() && _division.rank != 1);
        ShowLoadingSpinner(showSpinner);

        opponentCanvas.SetVisible(anyOpponents);
    }

    private void ShowLoadingSpinner(bool show) {
        // Returning when the state already matches keeps the per-second tick from restarting the
        // spinner animation.
        if (serverLoadingObj.gameObject.activeSelf == show) {
            return;
        }

        if (show) {
            serverLoadingObj.gameObject.SetActive(true);
            string searchingOpponents = LanguageManager.Get("pvpSearchingOpponents");
            serverLoadingObj.Play(true, true, searchingOpponents);
        } else {
            serverLoadingObj.Stop();
            serverLoadingObj.gameObject.SetActive(false);
        }
    }

    private void Refresh()
    {
        refreshBtn.interactable = false;

        _fetchingOpponents = true;
        PvpMessages.Opponents(_division.id, OnOpponentsSuccess, OnOpponentsError);
    }

    /// <summary>
    /// Advances a page, shows it, then refetches once the offset passes the list end. With 3 items
    /// and 7 opponents, the offset goes 0, 3, 6 (one opponent shown), then 9 ≥ 7 triggers Refresh.
    /// </summary>
    private void OnNextOpponentClick()
    {
        Pvp.Opponent[] opponentIt = _pvpOpponents;
        if (opponentIt == null) {
            return;
        }

        _opponentIndex += opponentItems.Length;
        UpdateOpponents();

        if (_opponentIndex >= opponentIt.Length)
        {
            Refresh();
        }
    }

    /// <summary>
    /// The checks are ordered: PVP downtime wins over rank 1, which wins over ticket cooldown; only
    /// the last branch shows opponents and the refresh button.
    /// </summary>
    private void UpdateOverlays() {
        if (!_pvpTimer.pvpAllowed) {
            downTimeCanvas.SetVisible(true);
            firstPlaceCanvas.SetVisible(false);
            attemptGrp.SetVisible(false);
            opponentCanvas.SetVisible(false);
            selectOpponentObj.SetActive(false);
            refreshBtn.gameObject.SetActive(false);
            ShowLoadingSpinner(false);
            infoCrewImg.ImageRef = REWARD_TIMEOUT_IMG;
            infoCrewObj.SetActive(true);
        } else if (_division.rank == 1) {
            downTimeCanvas.SetVisible(false);
            firstPlaceCanvas.SetVisible(true);
            attemptGrp.SetVisible(false);
            opponentCanvas.SetVisible(false);
            selectOpponentObj.SetActive(false);
            refreshBtn.gameObject.SetActive(false);
            ShowLoadingSpinner(false);
            infoCrewImg.ImageRef = FIRST_PLACE_IMG;
            infoCrewObj.SetActive(true);
        } else if (_pvpTickets.spendIn.IsIncomplete) {
            downTimeCanvas.SetVisible(false);
            firstPlaceCanvas.SetVisible(false);
            attemptGrp.SetVisible(true);
            opponentCanvas.SetVisible(false);
            selectOpponentObj.SetActive(false);
            refreshBtn.gameObject.SetActive(false);
            ShowLoadingSpinner(false);
            infoCrewImg.ImageRef = BATTLE_TIMEOUT_IMG;
            infoCrewObj.SetActive(true);
        } else {
            downTimeCanvas.SetVisible(false);
            firstPlaceCanvas.SetVisible(false);
            attemptGrp.SetVisible(false);
            opponentCanvas.SetVisible(true);
            selectOpponentObj.SetActive(true);
            refreshBtn.gameObject.SetActive(true);
            ShowLoadingSpinner(NeedOpponents());
            infoCrewObj.SetActive(false);
            infoCrewImg.ImageRef = null;
        }
    }

    private void UpdatePlayerRank() {
        // The text stays empty until the division has fetched its rank.
        playerInfo.playerRank.text = _division.HasFetchedRank ? _division.RankDescription() : null;
        UpdateOverlays();
    }

    private void OnOpponentsSuccess(NetMsg.Response response)
    {
        Pvp.OpponentsResponse pvp = new Pvp.OpponentsResponse();
        response.DeserializeInto(pvp);

        _pvpOpponents = pvp.pvpOpponents;
        _opponentIndex = 0;

        _fetchingOpponents = false;
        // The list expires after the server-configured matchStaleSeconds.
        _opponentsStaleAfter = Time.realtimeSinceStartup + ConfigFromServer.Instance.pvp.matchStaleSeconds;

        // Results may arrive after the panel has exited; the cache is still stored for the next
        // entry, but the widgets are only touched while entered.
        if (Entered)
        {
            refreshBtn.interactable = true;
            UpdateOpponents();
        }
    }

    private void OnOpponentsError(NetMsg.Response response)
    {
        ErrorPanel.DoStandardError(response);
        _fetchingOpponents = false;
        if (Entered)
        {
            refreshBtn.interactable = true;
        }
    }

    /// <summary>
    /// After the one-ticket purchase completes, a battle starts right away if every station is
    /// crewed; otherwise the player must confirm starting with empty slots.
    /// </summary>
    private void OnOpponentClick(int index) {
		Cost cost = new Cost(1, Currency.PvpTickets);
		PurchasePopupPanel.Build().Cost(cost).OnCompletion(() =>
		{
			if (HasFullBattleStations())
			{
				StartBattle(index);
			}
			else
			{
				string cancel = LanguageManager.Get("Cancel");
				string pvpStartBattle = LanguageManager.Get("pvpStartBattle");
				ConfirmationPopupPanel.Build().TTitle("BattleStationEmptySlotTitle")
				                      .TMessage("BattleStationEmptySlotMsg")
				                      .UseBigConfirm(false)
				                      .CancelText(cancel)
				                      .ConfirmText(pvpStartBattle)
				                      .OnConfirm(() =>
				{
					StartBattle(index);
				}).Show();
			}
		}).Show();
    }

    /// <summary>
    /// Playing, sampling and stopping puts the preview animation back at the clip's starting pose
    /// without running it.
    /// </summary>
    private void ResetAnimation()
    {
        ani.Play("PVPBattlePreviewStart");
        ani.Sample();
        ani.Stop();
    }

    private void SetHintText()
    {
        int hintIndex = UnityEngine.Random.Range(0, HINT_COUNT);
        loadingTxt.text = LanguageManager.Get("hintString" + hintIndex);
    }

    private void StartBattle(int bIndex)
    {
        // The opponent is read from the clicked item, so it matches what the player saw on the
        // current page.
        Pvp.Opponent opponent = opponentItems[bIndex].Opponent;

        ShipBattleMessages.CreateForId(opponent.id, _division.id, OnShipBattleStart, OnShipBattleError);

        UpdatePvPNotifications();

        SetHintText();
        int song = UnityEngine.Random.Range(0, battleMusic.Length);
        UISoundMgr.PlayMusic(battleMusic[song], true, true);
        ani.Play("PVPBattlePreviewStart");
        ani.PlayQueued("PVPBattlePreviewLoading");
        // The HUD fades out over one second.
        topHUDBar.GetComponent<CanvasGroup>().DOFade(0, 1);
        UISoundMgr.PlayClip(redAlertSound);
        // The UI stays locked until LoadBattle unlocks it or the error handler does.
        UIMgr.Instance.LockUIQuiet();
    }

    /// <summary>
    /// Full means the roster holds at least as many crew as the ship has stations; no setup counts
    /// as not full.
    /// </summary>
    private bool HasFullBattleStations() {
        if (_setup == null) {
            return false;
        }

        Ship ship = _setup.ship;
        BattleStations.Roster roster = _setup.roster;
        int stationCount = ship.battleStations.Length;
        return (roster.CrewCount >= stationCount);
    }

    private void OnShipBattleStart(NetMsg.Response response)
    {
        _battle = new Battle();
        response.DeserializeInto("ship_battle", _battle);

        // Drops the cached opponents so the next visit fetches a fresh list.
        _pvpOpponents = null;

        // The coroutine belongs to this panel, and the panel closes only at its end.
        StartCoroutine(LoadBattle());
    }

    /// <summary>
    /// Restores the preview's starting pose before the error handler unlocks the UI.
    /// </summary>
    private void OnShipBattleError(NetMsg.Response response)
    {
        ResetAnimation();
        ErrorPanel.DoStandardErrorUnlockUI(response);
    }

    private IEnumerator LoadBattle()
    {
        // Waits for the start clip; the queued loading clip keeps playing during the preload.
        while (ani.IsPlaying("PVPBattlePreviewStart"))
        {
            yield return null;
        }

        // The panel load starts first so it runs in parallel with the battle shot setup; the
        // coroutine then waits for both.
        IPanelFuture panelLoad = UIMgr.Instance.LoadPanel(typeof(ShipBattlePanel));
        yield return StartCoroutine(BattleShotManager.LoadSetup(_battle, FeatureSetup.currentSetup));
        _battle.preloaded = true;

        while (!panelLoad.IsLoaded)
        {
            yield return null;
        }

        // The UI is unlocked before ShipBattlePanel opens, and this panel closes last.
        UIMgr.Instance.IsUILocked = false;
        ShipBattlePanel.Open(_battle, NullQuestContext.INSTANCE);
        Close();
    }

    /// <summary>
    /// Returns null when no list is cached or the index is past its end.
    /// </summary>
    private Pvp.Opponent GetOpponent(int index)
    {
        Pvp.Opponent[] opponents = _pvpOpponents;
        if ((opponents != null) && (index < opponents.Length))
        {
            return opponents[index];
        }

        return null;
    }

    private void UpdateRefreshTimer()
    {
        // The opponent list stops taking input while the reward timer reports Stale.
        opponentCanvas.interactable = !_pvpTimer.Stale;
        _pvpTimer.CheckForRefresh();

        // During ticket cooldown only the countdown text updates; otherwise a fetch starts when
        // one is needed and none is pending.
        if (_pvpTickets.spendIn.IsIncomplete)
        {
            attemptTimeTxt.text = _pvpTickets.spendIn.FormatSecondsFromNow();
        }
        else if (!_fetchingOpponents && ShouldRefreshOpponents())
        {
            Refresh();
        }

        UpdateOverlays();
    }

    private void UpdatePvPNotifications()
    {
    }

    /// <summary>
    /// Serializable, so its widget fields are assigned in the inspector; it shows the player's
    /// saved setup.
    /// </summary>
    [Serializable]
    public class PVPShipInfo {

        public WebSprite ship_icon;
        public TextMeshProUGUI playerRank;
        public BattleStat shieldsStat;
        public BattleStat hullStat;
        public BattleStat attackStat;
        public BattleStat accuracyStat;
        public BattleStat evasionStat;
        public TextMeshProUGUI shipName;
        public TextMeshProUGUI shipLevel;
        public RarityDisplay rarityDisplay;
        public ShipBattleActionDisplay[] battleActions;
        public Button infoBtn;

        private Ship ship;
        private BattleStations.Roster _roster;

        public void Set(Pvp.InflatedShipSetup setup) {
            ship = setup.ship;
            ship_icon.ImageRef = ship.icon;
            shipName.text = ship.name;

            // Removing old listeners first keeps repeated Set calls from stacking info handlers.
            infoBtn.onClick.RemoveAllListeners();
            infoBtn.onClick.AddListener(() => {
                ItemInfoPopup.ShowShip(ship, 0);
            });

            _roster = setup.roster;

            string format = LanguageManager.Get("CrewLevelLabel") + " {0}";

            shipLevel.text = string.Format(format, ship.Level + 1);
            rarityDisplay.SetRarity(ship.rarity, ship.rarity);
            UpdateStats();
            InitSlots();
        }

        public void Clear() {
            ship = null;
            _roster = null;

            ship_icon.ImageRef = null;
            shipName.text = string.Empty;

            for (int i = 0; i < battleActions.Length; ++i) {
                battleActions[i].gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Fills the action displays in order: ship weapons first, then one per battle station
        /// holding that station's crew action (null when empty), then hides the rest. With 6
        /// displays, 2 weapons and 3 stations, slots 0-1 show weapons, 2-4 show stations 0-2 and
        /// slot 5 is hidden.
        /// </summary>
        private void InitSlots() {

            UnitAction[] weaponActions = ship.actions;
            int maxWeapons = Mathf.Min(weaponActions.Length, battleActions.Length);
            for (int i = 0; i < maxWeapons; i++) {
                ShipBattleActionDisplay activeBattleAction = battleActions[i];
                activeBattleAction.gameObject.SetActive(true);
                activeBattleAction.Set(weaponActions[i], true, ship);
            }

            BattleStations.Slot[] stations = ship.battleStations;
            int maxStations = Mathf.Min(maxWeapons + stations.Length, battleActions.Length);
            for (int i = maxWeapons; i < maxStations; i++) {
                ShipBattleActionDisplay activeBattleAction = battleActions[i];
                // Display index minus the weapon count gives the station index.
                Crew crew = _roster.GetCrew(i - maxWeapons);
                activeBattleAction.gameObject.SetActive(true);
                activeBattleAction.Set(crew == null ? null : crew.action, true, ship);
            }

            for (int i = maxStations; i < battleActions.Length; i++) {
                ShipBattleActionDisplay activeBattleAction = battleActions[i];
                activeBattleAction.gameObject.SetActive(false);
            }

        }

        private void UpdateStats()
        {
            shieldsStat.Set(BattleStat.StatType.Shields, ship.shields, false, false);
            hullStat.Set(BattleStat.StatType.Hull, ship.hull, false, false);
            attackStat.Set(BattleStat.StatType.Attack, ship.attack, true, true);
            accuracyStat.Set(BattleStat.StatType.Accuracy, ship.accuracy, true, true);
            evasionStat.Set(BattleStat.StatType.Evasion, ship.evasion, true, true);
        }
    }

}
