/*
 * Pre-battle screen for the current event's skirmish. On entry it fills the player and opponent
 * ship displays, the battle counter and two trait labels from the skirmish content, then poses the
 * intro animation on its first frame. Engage runs a purchase popup and warns about empty
 * battle-station slots. It then plays the intro, locks the UI and asks the server to start the
 * battle, and the returned battle is preloaded and passed to ShipBattlePanel. Resign asks for
 * confirmation and resets the skirmish on the server. Before either request, HasPhaseChanged
 * checks that the event is still in a skirmish state; if not, the panel logs an analytics event
 * and closes.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using DG.Tweening;
using TelveVia;
using TalreRia;

public class SkirmishBattleStartPanel : UIPanel
{
    // Close
    [SerializeField] private Button _closeBtn;
    [SerializeField] private CanvasGroup _statsCanvas;

    [Header("Ship Info")]
    [SerializeField] private SkirmishShipDisplay _playerShipDisplay;
    [SerializeField] private SkirmishShipDisplay _opponentShipDisplay;

    [Header("UI")]
    [SerializeField] private BuyButton engageBtn;
    [SerializeField] private Button resetSkirmishBtn;
    [SerializeField] private TextMeshProUGUI _crewScrollerTrait1;
    [SerializeField] private TextMeshProUGUI _crewScrollerTrait2;
    [SerializeField] private TextMeshProUGUI _trait1;
    [SerializeField] private TextMeshProUGUI _trait2;
    [SerializeField] private TextMeshProUGUI _battleNumber;
    [SerializeField] private WebSprite _backgroundImage;

    [Header("Battle Start")]
    [SerializeField] private Animation ani;
    [SerializeField] private AudioClip redAlertSound;
    [SerializeField] private AudioClip battleMusic;

    private Sprite[] _difficultiesInOrder;

    /// <summary>
    /// Looked up on the account every time it is read, so it reflects the latest event state.
    /// Skirmish dereferences it without a null check, so it is only used after the guard in
    /// OnEnter.
    /// </summary>
    private GameEvent CurrentEvent
    {
        get { return Account.Instance.character.GetCurrentEvent(); }
    }

    private GameEvent.SkirmishEventContent Skirmish
    {
        get { return CurrentEvent.SkirmishContent; }
    }

    public override UIMgr.LayerNames Layer
    {
        get { return UIMgr.LayerNames.Fullscreen; }
    }

    public void Start()
    {
        if (_closeBtn != null)
        {
            _closeBtn.onClick.AddListener(() => Close());
        }

        _backgroundImage.ImageRef = new ImageRef("/collection_vault/vault_item_bg_popup.png");
        // Listeners are bound in Start, so they attach once per panel instance, not once per
        // entry.
        engageBtn.button.onClick.AddListener(() => StartBattleIfSlotsFull());
        resetSkirmishBtn.onClick.AddListener(() => ResignSkirmish());
    }

    protected override void OnEnter()
    {
        SectorMapPanel.instance.open = false;
        _statsCanvas.SetVisible(true);

        // On this early return the displays keep whatever they held before; everything below needs
        // an event in the skirmish phase.
        if (CurrentEvent == null || !CurrentEvent.IsSkirmishPhase)
        {
            string warning2 = CurrentEvent == null? "Current Event is null" : "Current Event phase is not a Skirmish";
            Debug.LogWarning(warning2);
            return;
        }

        _playerShipDisplay.Set(Skirmish.Ship, Skirmish.BonusHull, Skirmish.HullDamage, Skirmish.BattleStations);
        // The opponent is shown with zero bonus hull, zero damage and no battle stations.
        _opponentShipDisplay.Set(Skirmish.CurrentOpponent, 0, 0, null);
        SetBattleNumber();
        // CurrentBattleTraits is indexed at 0 and 1, so it must hold at least two entries.
        SetTraits(Skirmish.CurrentBattleTraits[0], Skirmish.CurrentBattleTraits[1]);
        ResetAnimation();

        TutorialStateMachineManager.Instance.FireEvent(new Dictionary<string, string>
        {
            {"event", "enter_skirmish_crew_select"}
        });
    }

    protected override void OnExit()
    {
        ani.Stop();
        _playerShipDisplay.CleanUp();
    }

    private void SetBattleNumber() 
    {
        // battleIndex is zero-based. For example, battleIndex 2 with 5 opponents at the current
        // difficulty displays "3/5".
        int currentBattle = Skirmish.battleIndex + 1;
        int totalBattles = Skirmish.Opponents[Skirmish.currentDifficulty].Count;
        _battleNumber.text = string.Format("{0}/{1}", currentBattle, totalBattles);
    }

    private void ResetAnimation()
    {
        // Playing, sampling and then stopping the clip sets the objects to its first frame without
        // leaving it running. This is what restores the pre-battle look after a failed start.
        ani.Play("SkirmishShipBattlePreviewStart");
        ani.Sample();
        ani.Stop();
    }

    private void ResignSkirmish()
    {
        ConfirmationPopupPanel.Build()
            .TTitle("AbandonSkirmishTitle")
            .TMessage("ResignSkirmish")
            .OnConfirm(() => Resign())
            .Show();
    }

    private void Resign()
    {
        // The server is called only while the event is still in a valid skirmish state.
        if (HasPhaseChanged())
        {
            new TalreRia.CustomEvent("skirmishbattlestart_panel_error")
                .Category("skirmish").Subcategory("phase_change_error").Value("resign").Send();

            Close();
            return;
        }

        // The UI stays locked while the reset request is pending, and both callbacks unlock it
        // before navigating away.
        UIMgr.Instance.IsUILocked = true;
        EventMessages.ResetSkirmishProgression(CurrentEvent.instance_id, CurrentEvent.opened_phase,
                response =>
                {
                    UIMgr.Instance.IsUILocked = false;
                    UIMgr.Instance.EnsurePanel<SkirmishEventDashboard>((p) => p.Open());
                    Close();
                },
                response => 
                {
                    UIMgr.Instance.IsUILocked = false;
                    new TalreRia.CustomEvent("skirmishbattlestart_panel_error")
                        .Category("skirmish").Subcategory("phase_change_error").Value("resign2").Send();

                    Close();
                });
    }

    private void SetTraits(string trait1, string trait2)
    {
        string traitStr1 = ConfigFromServer.Instance.NameForTrait(trait1);
        string traitStr2 = ConfigFromServer.Instance.NameForTrait(trait2);
        _crewScrollerTrait1.text = traitStr1;
        _trait2.text = traitStr1;
        _crewScrollerTrait2.text = traitStr2;
        _trait1.text = traitStr2;
    }

    private void StartBattleIfSlotsFull()
    {
        // Nothing starts until the purchase popup completes. With full stations the battle starts
        // directly; otherwise a confirmation still lets the player start with empty slots.
        PurchasePopupPanel.Build()
            .OnCompletion(() =>
            {
                if (HasFullBattleStations())
                {
                    StartBattle();
                }
                else
                {
                    ConfirmationPopupPanel.Build()
                        .TTitle("BattleStationEmptySlotTitle")
                        .TMessage("BattleStationEmptySlotMsg")
                        .UseBigConfirm(false)
                        .CancelText(LanguageManager.Get("Cancel"))
                        .ConfirmText(LanguageManager.Get("pvpStartBattle"))
                        .OnConfirm(() => StartBattle())
                        .Show();
                }
            }).Show();
    }

    private bool HasFullBattleStations()
    {
        BattleStations.Roster roster = _playerShipDisplay._battleStationsDisplay.Roster;
        int battleStationCount = Skirmish.Ship.battleStations.Length;
        // The stations count as full when the crew count is at least the ship's station count. For
        // example, 4 crew on a 4-station ship is full, while 3 crew is not.
        return roster.CrewCount >= battleStationCount;
    }

    private void StartBattle()
    {
        if (HasPhaseChanged())
        {
            new TalreRia.CustomEvent("skirmishbattlestart_panel_error")
                .Category("skirmish").Subcategory("phase_change_error").Value("start_battle").Send();

            string errorTitle = LanguageManager.instance.GetValue("EventPhaseComplete");
            string errorMessage = LanguageManager.instance.GetValue("EventPhaseCompleteMessage");
            // The panel is closed before the standard error panel is shown.
            Close();
            ErrorPanel.DoStandardError(errorTitle, errorMessage);
            return;
        }

        // The stats fade out over one second and battle music starts. The intro clip then plays
        // with the loading clip queued behind it, and the UI is locked quietly before the server
        // request.
        _statsCanvas.DOFade(0f, 1f);
        UISoundMgr.PlayMusic(battleMusic, true, true);
        ani.Play("SkirmishShipBattlePreviewStart");
        ani.PlayQueued("ShipBattlePreviewLoading");
        UISoundMgr.PlayClip(redAlertSound);
        UIMgr.Instance.LockUIQuiet();
        StartSkirmishBattle();
    }

    private void StartSkirmishBattle()
    {
        // The player's roster is encoded as an id string and sent along with the event instance id
        // and its opened phase.
        string stationEntries = _playerShipDisplay._battleStationsDisplay.Roster.IdStringFromRoster();

        ShipBattleMessages.StartForEvent(
            CurrentEvent.instance_id, CurrentEvent.opened_phase, stationEntries,
            response =>
            {
                var battle = new ShipBattle.Battle();
                // The battle is read from the response's "ship_battle" field and then loaded by a
                // coroutine on this panel.
                response.DeserializeInto("ship_battle", battle);
                StartCoroutine(LoadBattle(battle));
            },
            response =>
            {
                // On failure the intro pose is restored and the UI unlocked, so the player is not
                // left behind a lock, before the panel closes with an error.
                ResetAnimation();
                UIMgr.Instance.IsUILocked = false;

                new TalreRia.CustomEvent("skirmishbattlestart_panel_error")
                    .Category("skirmish").Subcategory("phase_change_error").Value("start_battle2").Send();

                string errorTitle = LanguageManager.instance.GetValue("EventPhaseComplete");
                string errorMessage = LanguageManager.instance.GetValue("EventPhaseCompleteMessage");
                Close();
                ErrorPanel.DoStandardError(errorTitle, errorMessage);
            });
    }

    /// <summary>
    /// This is static so other code can use the same test. It returns true when there is no event,
    /// the event has ended, it is not in the skirmish phase, its progress is "available", or it has
    /// no ship.
    /// </summary>
    public static bool HasPhaseChanged()
    {
        GameEvent currentEvent = Account.Instance.character.GetCurrentEvent();

        if (currentEvent == null || currentEvent.HasEnded() || !currentEvent.IsSkirmishPhase)
        {
            return true;
        }

        // This is a direct cast, so in the skirmish phase the content must be a
        // SkirmishEventContent.
        var temp = (GameEvent.SkirmishEventContent) currentEvent.content;

        // these represent states for which the phase has "changed"
        if (temp.currentProgress == "available" || temp.Ship == null)
        {
            return true;
        }

        return false;
    }

    private IEnumerator LoadBattle(ShipBattle.Battle battle)
    {
        // The coroutine waits frame by frame only for the intro clip, so the queued loading clip
        // may play while the setup loads.
        while (ani.IsPlaying("SkirmishShipBattlePreviewStart"))
        {
            yield return null;
        }

        yield return StartCoroutine(BattleShotManager.LoadSetup(battle, FeatureSetup.currentSetup));
        // The battle is flagged as preloaded only after LoadSetup has finished.
        battle.preloaded = true;

        IPanelFuture panelLoad = UIMgr.Instance.LoadPanel(typeof(ShipBattlePanel));
        // The panel future is polled once per frame until ShipBattlePanel is loaded.
        while (!panelLoad.IsLoaded)
        {
            yield return null;
        }

        // The UI unlocks only once the battle panel can open, just before this panel closes.
        UIMgr.Instance.IsUILocked = false;
        ShipBattlePanel.Open(battle);
        Close();
    }
}
