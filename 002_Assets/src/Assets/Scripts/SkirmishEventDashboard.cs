/*
 * Dashboard for the current skirmish event. The player cycles through normal, elite and epic
 * difficulty, sees that difficulty's opponent timeline and assigned ship, and pays intel to begin.
 * On entry the current event and its skirmish content are read once and cached; without a
 * skirmish-phase event the controls are disabled. Starting runs a purchase popup, sends the chosen
 * difficulty to the server and, on success, opens SkirmishBattleStartPanel. While the panel is
 * open, a coroutine refreshes the intel in the currency bar every second, and OnExit removes the
 * listeners added on entry and stops that coroutine.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TalreRia;
using VirtualList;
using UI;
using TMPro;

public class SkirmishEventDashboard : UIPanel
{
    [SerializeField] private Button _shipSelectButton; // any ship spot or the plus
    [SerializeField] private Button _plusButton; // plus button on ship
    [SerializeField] private VirtualGridList _virtualOpponentList; // timeline of opponents

    public TextMeshProUGUI headerTxt;
    public WebSprite bgImage;
    public SkirmishSelectionShip selectShipPrefab; // hexagonal ship img to select your ship
    public BuyButton skirmishStartBtn;
    public WebSprite difficultySelectionIcon;
    public WebSprite difficultyBgIcon;
    public TextMeshProUGUI difficultySettingTxt;
    public Button leftSelectionBtn;
    public Button rightSelectionBtn;
    public TopHudBar currencyBar;

    /// <summary>
    /// Holds "normal", "elite" or "epic" as set by the Difficulty methods. Any other value matches
    /// no case in the switches below.
    /// </summary>
    private string _selectedDifficulty;
    private Coroutine _updateCoroutine;


    public override UIMgr.LayerNames Layer
    {
        get { return UIMgr.LayerNames.Fullscreen; }
    }

    /// <summary>
    /// Both values are cached in OnEnter, so they stay as read on entry until the next entry.
    /// </summary>
    GameEvent CurrentEvent { get; set; }
    GameEvent.SkirmishEventContent Skirmish { get; set; }

    public void Start()
    {
        _virtualOpponentList.Clear();
    }

    protected override void OnEnter()
    {
        bgImage.ImageRef = new ImageRef("/collection_vault/vault_item_bg_popup.png");
        // Listeners are added on every entry and removed in OnExit, so repeated openings do not
        // stack handlers.
        EscapeButton.onClick.AddListener(() => Close());

        currencyBar.Open(true);

        CurrentEvent = Account.Instance.character.GetCurrentEvent();
        // The as-cast yields null when the content is not skirmish content.
        Skirmish = CurrentEvent != null ? CurrentEvent.content as GameEvent.SkirmishEventContent : null;

        if (CurrentEvent != null && CurrentEvent.IsSkirmishPhase)
        {
            headerTxt.gameObject.SetActive(true);
            headerTxt.text = CurrentEvent.name;
            // The dashboard opens on the difficulty the server reports as current.
            SetDifficulty(Skirmish.currentDifficulty);
            _shipSelectButton.onClick.AddListener(OpenShipSelect);
            _plusButton.onClick.AddListener(OpenShipSelect);
            skirmishStartBtn.button.onClick.AddListener(LockDifficulty);
        }
        else
        {
            // The fallback only sets the label; it loads no opponent list or ship.
            _selectedDifficulty = "normal";
            difficultySettingTxt.text = LanguageManager.Get("SkirmishNormal");
            _shipSelectButton.interactable = false;
            _plusButton.interactable = false;
            skirmishStartBtn.button.interactable = false;
            headerTxt.gameObject.SetActive(false);
        }

        // The cost is shown whenever skirmish content exists, even if the button was disabled
        // above.
        if (Skirmish != null)
        {
            Cost cost = new Cost(Skirmish.startCost,Currency.Intel);
            skirmishStartBtn.Set(LanguageManager.Get("SkirmishStart"),cost);
        }

        _updateCoroutine = StartCoroutine(UpdateIntelEverySecond());

        TutorialStateMachineManager.Instance.FireEvent(new Dictionary<string, string>
        {
            {"event", "enter_skirmish_dashboard"}
        });
    }

    private void SetShip(string difficulty)
    {
        // The start button is enabled only when a ship is assigned for the difficulty shown.
        if (ShipIsAssigned(difficulty))
        {
            selectShipPrefab.SetShip(Skirmish.configs[difficulty].currentShip, Skirmish.configs[difficulty].hullBonus);
            skirmishStartBtn.button.interactable = true;
        }
        else
        {
            selectShipPrefab.SetShip(null, 0);
            skirmishStartBtn.button.interactable = false;
        }
    }

    public void SetDifficulty(string difficulty) {
        _selectedDifficulty = difficulty;
        // An unrecognised difficulty leaves the label and list unchanged, but it is still stored
        // and passed to SetShip.
        switch (_selectedDifficulty)
        {
            case "normal" :
                DifficultyNormal();
                break;
            case "elite" :
                DifficultyElite();
                break;
            case "epic":
                DifficultyEpic();
                break;
        }

        // Existing listeners are cleared first because SetDifficulty can run more than once per
        // entry.
        leftSelectionBtn.onClick.RemoveAllListeners();
        leftSelectionBtn.onClick.AddListener(() => DifficultyLeft());

        rightSelectionBtn.onClick.RemoveAllListeners();
        rightSelectionBtn.onClick.AddListener(() => DifficultyRight());

        SetShip(difficulty);
    }

    private void DifficultyNormal()
    {
        _selectedDifficulty = "normal";
        difficultySettingTxt.text = LanguageManager.Get("SkirmishNormal");
        difficultySelectionIcon.ImageRef = MasteryUtils.ToIconRef(Quest.MasteryLevel.Standard);
        difficultyBgIcon.ImageRef = MasteryUtils.ToIconRef(Quest.MasteryLevel.Standard);
        // Opponents must contain a key for every difficulty that can be selected.
        List<GameEvent.SkirmishEventContent.SkirmishBattleCollection.SkirmishBattle> opponentSeries =
            Skirmish.Opponents[_selectedDifficulty];
        _virtualOpponentList.SetSource(new SimpleSource<GameEvent.SkirmishEventContent.SkirmishBattleCollection.SkirmishBattle, SkirmishOpponentTimelineItem>(opponentSeries));
    }

    private void DifficultyElite()
    {
        _selectedDifficulty = "elite";
        difficultySettingTxt.text = LanguageManager.Get("SkirmishElite");
        difficultySelectionIcon.ImageRef = MasteryUtils.ToIconRef(Quest.MasteryLevel.Elite);
        difficultyBgIcon.ImageRef = MasteryUtils.ToIconRef(Quest.MasteryLevel.Elite);
        List<GameEvent.SkirmishEventContent.SkirmishBattleCollection.SkirmishBattle> opponentSeries =
            Skirmish.Opponents[_selectedDifficulty];
        _virtualOpponentList.SetSource(new SimpleSource<GameEvent.SkirmishEventContent.SkirmishBattleCollection.SkirmishBattle, SkirmishOpponentTimelineItem>(opponentSeries));
    }

    private void DifficultyEpic()
    {
        _selectedDifficulty = "epic";
        difficultySettingTxt.text = LanguageManager.Get("SkirmishEpic");
        difficultySelectionIcon.ImageRef = MasteryUtils.ToIconRef(Quest.MasteryLevel.Epic);
        difficultyBgIcon.ImageRef = MasteryUtils.ToIconRef(Quest.MasteryLevel.Epic);
        List<GameEvent.SkirmishEventContent.SkirmishBattleCollection.SkirmishBattle> opponentSeries =
            Skirmish.Opponents[_selectedDifficulty];
        _virtualOpponentList.SetSource(new SimpleSource<GameEvent.SkirmishEventContent.SkirmishBattleCollection.SkirmishBattle, SkirmishOpponentTimelineItem>(opponentSeries));
    }

    private void DifficultyLeft()
    {
        // Left cycles backwards through the order normal → elite → epic, wrapping around: normal
        // to epic, elite to normal, epic to elite. The ship and start button are then refreshed.
        switch (_selectedDifficulty)
        {
            case "normal":
                DifficultyEpic();
                break;
            case "elite":
                DifficultyNormal();
                break;
            case "epic":
                DifficultyElite();
                break;
        }

        SetShip(_selectedDifficulty);
    }

    private void DifficultyRight()
    {
        // Right cycles forwards: normal to elite, elite to epic, epic back to normal.
        switch (_selectedDifficulty)
        {
            case "normal":
                DifficultyElite();
                break;
            case "elite":
                DifficultyEpic();
                break;
            case "epic":
                DifficultyNormal();
                break;
        }

        SetShip(_selectedDifficulty);
    }

    private bool ShipIsAssigned(string difficulty)
    {
        GameEvent.SkirmishEventContent.SkirmishEventConfig config = Skirmish.configs[difficulty];

        // A ship counts as assigned only when a config exists for the difficulty and its ship id
        // is nonzero.
        if (config != null && config.current_ship_id != 0)
        {
            return true;
        }

        return false;
    }

    private void OpenShipSelect()
    {
        ShipSelectPanel.OpenForEvent(_selectedDifficulty);
    }

    private void LockDifficulty()
    {
        // The event must still be running before intel is charged; otherwise an error is logged
        // and shown, and the dashboard closes.
        if (CurrentEvent.IsRunning())
        {
        // The charge is the skirmish's startCost in intel.
        var cost = new Cost (this.Skirmish.startCost, Currency.Intel);

        PurchasePopupPanel.Build()
            .Cost(cost)
            .OnCompletion(() => OpenBattleStations()).Show ();
        }
        else
        {
        new TalreRia.CustomEvent("dashboard_error")
                .Category("skirmish").Subcategory("phase_change_error").Value("begin_skirmish").Send();

            string errorTitle = LanguageManager.instance.GetValue("EventPhaseComplete");
            string errorMessage = LanguageManager.instance.GetValue("EventPhaseCompleteMessage");
            ErrorPanel.DoStandardError(errorTitle, errorMessage);
            Close();
        }
    }

    private void OpenBattleStations()
    {
        // The selected difficulty is sent to the server with the event instance id and opened
        // phase. Only a successful reply opens the battle start panel.
        EventMessages.SkirmishDifficulty(CurrentEvent.instance_id, CurrentEvent.opened_phase, _selectedDifficulty,
            success =>
            {
                UIMgr.Instance.EnsurePanel<SkirmishBattleStartPanel>(p => p.Open());
            }, error =>
            {
            new TalreRia.CustomEvent("dashboard_error")
                    .Category("skirmish").Subcategory("phase_change_error").Value("difficulty_response").Send();
                string errorTitle = LanguageManager.instance.GetValue("EventPhaseComplete");
                string errorMessage = LanguageManager.instance.GetValue("EventPhaseCompleteMessage");
                ErrorPanel.DoStandardError(errorTitle, errorMessage);
                Close();
            });
    }

    protected override void OnExit()
    {
        currencyBar.Close();
        EscapeButton.onClick.RemoveAllListeners();
        _shipSelectButton.onClick.RemoveAllListeners();
        _plusButton.onClick.RemoveAllListeners();
        skirmishStartBtn.button.onClick.RemoveAllListeners();

        // The coroutine reference is cleared so the next entry starts a new refresh loop.
        if (_updateCoroutine != null)
        {
            StopCoroutine(_updateCoroutine);
            _updateCoroutine = null;
        }
    }

    IEnumerator UpdateIntelEverySecond()
    {
        // The loop never ends on its own; it stops only through StopCoroutine in OnExit.
        while(true)
        {
            currencyBar.UpdateIntel();
            yield return Yielders.Seconds(1f);
        }
    }
}
