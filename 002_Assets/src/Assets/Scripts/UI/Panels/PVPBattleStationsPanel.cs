/*
 * Lets the player pick one of their ships that the division allows and edit its battle-station
 * setup, saving to the server only when something changed. Open stores the division before the
 * panel enters, and OnEnter builds the list of eligible ships. It then makes a working setup plus
 * a baseline copy and shows the chosen ship. DisplayShip writes the selected ship into the shared
 * _setup and re-initialises battleStations with it, so crew edits follow the ship being shown.
 * Close, back and engage all compare the working setup with the baseline, and any save goes
 * through SaveAndThen.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Pvp;
using TelveVia;

public class PVPBattleStationsPanel : UIPanel {
	public override UIMgr.LayerNames Layer {
		get {
			return UIMgr.LayerNames.Fullscreen;
		}
	}

    public Button closeBtn;
    public Button backBtn;

    public CanvasGroup statsCanvas;
    public TextMeshProUGUI restrictionsTxt;
    public WebSprite ship_icon;
    public BattleStat shieldsStat;
    public BattleStat hullStat;
    public BattleStat attackStat;
    public BattleStat accuracyStat;
    public BattleStat evasionStat;
    public TextMeshProUGUI advancedStats;
    public TextMeshProUGUI shipName;
    public TextMeshProUGUI shipLevel;
    public RarityDisplay rarityDisplay;
    public Image shipclassIcon;
    public TextMeshProUGUI shipclassText;
    public Button engageBtn;
    public WebSprite tierIcon;
    public TextMeshProUGUI tierName;

    public GameObject changeShipObj;
    public Button nextShipBtn;
    public Button previousShipBtn;
    public SelectCrewPanel crewPanel;

    public PVPBattleStationsDisplay battleStations;

    /// <summary>
    /// Set by Open before the panel enters and cleared in OnExit; OnEnter reads it unchecked.
    /// </summary>
    private Pvp.Division _division;

    /// <summary>
    /// Working setup: DisplayShip changes its ship and battleStations receives it for crew edits.
    /// </summary>
    private InflatedShipSetup _setup;
    /// <summary>
    /// Baseline that IsDirty compares against; null when the division has no saved setup.
    /// </summary>
    private InflatedShipSetup _startingSetup;

    private Ship _ship;
    private int _shipIndex;

    /// <summary>
    /// Only ships the division accepts; _shipIndex points into this list.
    /// </summary>
    private readonly List<Ship> _ships = new List<Ship>();

    public static void Open(Pvp.Division division) {
        UIMgr.Instance.EnsurePanel<PVPBattleStationsPanel>(panel => {
            // Assigned before panel.Open so OnEnter already sees the division.
            panel._division = division;
            panel.Open();
        });
    }

    private void Start() {
        if (closeBtn != null) {
            closeBtn.onClick.AddListener(OnCloseClick);
        }

        if (backBtn != null) {
            backBtn.onClick.AddListener(OnBackClick);
        }

        if (engageBtn != null) {
            engageBtn.onClick.AddListener(OnEngageClick);
        }

        if (advancedStats != null) {
            advancedStats.text = null;
        }

        nextShipBtn.onClick.AddListener(() => OnShipChange(1));
        previousShipBtn.onClick.AddListener(() => OnShipChange(-1));
    }

    protected override void OnEnter() {
        SectorMapPanel.instance.open = false;

        tierIcon.ImageRef = _division.GetDivisionImage();
        tierName.text = _division.name;
        restrictionsTxt.text = _division.description;

        statsCanvas.SetVisible(true);

        Character character = Account.Instance.character;

        List<Ship> characterShips = character.ships;
        _ships.Clear();
        for (int i = 0; i < characterShips.Count; ++i) {
            Ship ship = characterShips[i];
            if (_division.CanUseShip(ship)) {
                _ships.Add(ship);
            }
        }
        // Both arrows are disabled when there are fewer than two eligible ships, since cycling
        // would have nothing to move to.
        nextShipBtn.interactable = previousShipBtn.interactable = (_ships.Count > 1);

        // A saved setup is inflated twice: _setup is the one edited and _startingSetup stays as
        // the comparison baseline.
        ShipSetup saveSetup = _division.setup;
        if (saveSetup != null) {
            _setup = saveSetup.Inflate(character);
            _startingSetup = saveSetup.Inflate(character);
        } else {
            _setup = new InflatedShipSetup();
            _setup.ship = character.CurrentShip;
            _startingSetup = null;
        }

        // Falls back to the first eligible ship when the saved or current ship is not allowed in
        // this division.
        if (!_ships.Contains(_setup.ship)) {
            _setup.ship = _ships[0];
        }
        Ship ship2 = _setup.ship;
        _shipIndex = _ships.IndexOf(ship2);
        DisplayShip(ship2);

        changeShipObj.SetActive(true);
    }

    protected override void OnExit() {
        _division = null;
        _ships.Clear();

        UIMgr.Instance.ClosePanel<ActionPreviewPopup>();

        ship_icon.ImageRef = null;

        battleStations.Cleanup();
    }

    private void ReturnToMatchMaking() {
        PVPMatchPanel.Open(_division);
        Close();
    }

    /// <summary>
    /// Wraps in both directions: with 3 ships, index 2 stepping +1 becomes 0, and index 0 stepping
    /// -1 becomes 2.
    /// </summary>
    private void OnShipChange(int direction) {
        int count = _ships.Count;
        if (direction > 0) {
            if (_shipIndex + 1 == count) {
                _shipIndex = 0;
            } else {
                _shipIndex++;
            }
        } else if (_shipIndex == 0) {
            _shipIndex = count - 1;
        } else {
            _shipIndex--;
        }

        DisplayShip(_ships[_shipIndex]);
    }

    private void SetDivisionRarity() {
    }

    private bool IsDirty() {
        return (!_setup.EquivalentTo(_startingSetup));
    }

    private void OnEngageClick() {
        SaveAndThen(ReturnToMatchMaking);
    }

    private void OnCloseClick() {
        // In the prompt, Save stores the changes and then closes; Cancel closes and drops the
        // edits.
        if (IsDirty()) {
            ConfirmationPopupPanel.Build()
                .TTitle("PVPSaveChangesTitle")
                .TMessage("PVPSaveChangesDesc")
                .CancelText(LanguageManager.Get("Cancel"))
                .ConfirmText(LanguageManager.Get("Save"))
                .OnConfirm(() => SaveAndThen(Close))
                .OnCancel(Close)
                .Show();
        } else {
            Close();
        }
    }

    private void OnBackClick() {
        // Same prompt as closing, except both choices return to the match panel instead of
        // closing.
        if (IsDirty()) {
            ConfirmationPopupPanel.Build()
                .TTitle("PVPSaveChangesTitle")
                .TMessage("PVPSaveChangesDesc")
                .CancelText(LanguageManager.Get("Cancel"))
                .ConfirmText(LanguageManager.Get("Save"))
                .OnConfirm(() => SaveAndThen(ReturnToMatchMaking))
                .OnCancel(ReturnToMatchMaking)
                .Show();
        } else {
            ReturnToMatchMaking();
        }
    }

    /// <summary>
    /// Runs next right away when nothing changed. Otherwise it locks the UI during the request, and
    /// the success callback unlocks it and runs next. On error the request goes to
    /// ErrorPanel.DoStandardErrorUnlockUI and next is not run.
    /// </summary>
    private void SaveAndThen(Action next) {
        if (IsDirty()) {
            UIMgr.Instance.IsUILocked = true;

            PvpMessages.SetShipSetup(_division.id, _setup,
                response => {
                    UIMgr.Instance.IsUILocked = false;
                    next();
                },
                ErrorPanel.DoStandardErrorUnlockUI
            );
        } else {
            next();
        }
    }

    /// <summary>
    /// Writing the ship into _setup is what moves the shared setup over to the new selection.
    /// </summary>
    private void DisplayShip(Ship ship) {
        _setup.ship = ship;

        ship_icon.ImageRef = ship.icon;
        shipName.text = ship.name;

        string levelLabel = LanguageManager.Get("CrewLevelLabel") + " {0}";
        // The stored level is shown plus one, so Level 0 is displayed as "1" after the localized
        // label.
        shipLevel.text = string.Format(levelLabel, ship.Level + 1);

        rarityDisplay.SetRarity(ship.rarity, ship.rarity);
        UpdateStats(ship);

        // Re-initialised with every ship change so the station display matches the ship's
        // stations.
        battleStations.Init(_division, _setup);
    }

    private void UpdateStats(Ship ship) {
        shieldsStat.Set(BattleStat.StatType.Shields, ship.shields, false, false);
        hullStat.Set(BattleStat.StatType.Hull, ship.hull, false, false);
        attackStat.Set(BattleStat.StatType.Attack, ship.attack, true, true);
        accuracyStat.Set(BattleStat.StatType.Accuracy, ship.accuracy, true, true);
        evasionStat.Set(BattleStat.StatType.Evasion, ship.evasion, true, true);
        if (advancedStats != null) {
            advancedStats.text = ship.GetAdvancedStatString();
        }
    }

}
