/*
 * Shows the pre-battle screen for a ship-battle quest: the player's current ship and its stats, a
 * difficulty selector that steps through mastery levels, the energy cost, and the battle-station
 * crew roster. OpenForQuest stores the quest, context, autostart flag and mastery before Open, so
 * OnEnter can fill the view from them, and OnExit clears them again. A battle starts either by
 * autostart or from the purchase popup opened by the opponent item. StartBattle sends the start
 * request, plays the preview animation and locks the UI. On success, LoadBattle loads the battle
 * panel and shot setup, then unlocks the UI, opens ShipBattlePanel and closes this panel; on
 * error, the animation is reset and the error panel unlocks the UI.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ShipBattleStartPanel : UIPanel
{
#pragma warning disable 0169, 0414, 0649
	public Button closeBtn;
	public CanvasGroup statsCanvas;
	public WebSprite ship_icon;
	public CrewAvatarDisplay playerAvatar;
	public TMPro.TextMeshProUGUI playerName;
	public BattleStat shieldsStat;
	public BattleStat hullStat;
	public BattleStat attackStat;
	public BattleStat accuracyStat;
	public BattleStat evasionStat;
	public Button playerInfoBtn;
	public TMPro.TextMeshProUGUI shipName;
	public TMPro.TextMeshProUGUI shipLevel;
	public RarityDisplay rarityDisplay;
	public BuyButton engageBtn;
	public EnergyBalanceButton energyBalance;
	public TMPro.TextMeshProUGUI titleText;
	public CanvasGroup energyAndTitleGroup;
	public GameObject difficultyDisplay;
	public Button nextLevelBtn;
	public Button backLevelBtn;
	public TMPro.TextMeshProUGUI difficultyTitle;
	public Image difficultyIcon;
	public DifficultyLevelSprites difficultySprites;
	public CanvasGroup lockedIcon;


	public PvpOpponentItem opponentItem;
	public Animation ani;
	public AudioClip redAlertSound;
	public BattleStationsDisplay battleStations;
	public GameObject redAlertBits;
	public AudioClip[] battleMusic;

	private Ship _ship;
	private bool _autostartQuest;
	private Quest.ShipBattleQuest _quest;
	private ShipBattle.Battle _battle;
	private Quest.MasteryLevel _currentMasteryLevel;
	private Sprite[] _difficultiesInOrder;
	private QuestContext _context;

	public override UIMgr.LayerNames Layer => UIMgr.LayerNames.Fullscreen;

	public static void OpenForQuest(Quest.ShipBattleQuest quest, QuestContext context, bool autostart = false, Quest.MasteryLevel mastery = Quest.MasteryLevel.Standard)
	{
		// The callback sets every field before Open, so OnEnter sees this quest, mastery level and
		// context rather than the ones from a previous opening.
		UIMgr.Instance.EnsurePanel<ShipBattleStartPanel>(panel =>
		{
			panel._quest = quest;
			panel._autostartQuest = autostart;
			panel._currentMasteryLevel = mastery;
			panel._context = context;
			panel.Open();
		});
	}

	private void Start()
	{
		if (closeBtn != null)
		{
			closeBtn.onClick.AddListener(OnClose);
		}

		// OnDifficultyChange indexes this array with the integer value of the mastery level, so
		// the entries must follow the enum order. For example, Elite picks index 1 only if Elite's
		// value is 1.
		_difficultiesInOrder = new[]
		{
			difficultySprites.standard,
			difficultySprites.elite,
			difficultySprites.epic,
		};

		nextLevelBtn.onClick.AddListener(() => OnDifficultyChange(1));
		backLevelBtn.onClick.AddListener(() => OnDifficultyChange(-1));
		opponentItem.btn.button.onClick.AddListener(OnOpponentClick);
		// Changing the crew roster re-runs UpdateStats, which redraws all five stat widgets from
		// _ship.
		battleStations.onRosterChanged.AddListener(UpdateStats);

        playerInfoBtn.onClick.AddListener(ShowPlayerInfo);
    }

	protected override void OnEnter()
	{
		SectorMapPanel.instance.open = false;
		statsCanvas.SetVisible(true);
		energyAndTitleGroup.SetVisible(true);
		energyBalance.UpdateEnergyUI();
		Character character = Account.Instance.character;
		_ship = character.CurrentShip;
		ship_icon.ImageRef = _ship.icon;
		shipName.text = _ship.name;
		if (playerAvatar != null)
		{
			playerAvatar.crewAvatar = character.crewAvatar;
		}
		playerName.text = character.display_name;
		shipLevel.text = $"LVL {_ship.Level}";
		rarityDisplay.SetRarity(_ship.rarity, _ship.rarity);
		ShowRedAlert(true);
		ResetAnimation();
		titleText.text = _quest != null ? _quest.name : string.Empty;
		ShowEnergy(_quest != null);
		difficultyDisplay.SetActive(true);
		// Calling with direction 0 fills in the title, icon, lock state, opponent and engage
		// button for the mastery level passed to OpenForQuest.
		OnDifficultyChange(0);
		UpdateStats();
		// Autostart needs a quest, an engage button and the flag. The battle request is sent
		// before battleStations.Init runs.
		if (_quest != null && engageBtn != null && _autostartQuest)
		{
			StartBattle();
		}

        battleStations.Init();
	}

	protected override void OnExit()
	{
		ship_icon.ImageRef = null;
		playerName.text = null;
		if (playerAvatar != null)
		{
			playerAvatar.crewAvatar = null;
		}
		_ship = null;
		opponentItem.SetPvp(null);
		ani.Stop();
		_quest = null;
		_battle = null;
		// Resetting the flag stops a later opening that does not ask for autostart from starting a
		// battle straight away.
		_autostartQuest = false;
		battleStations.Cleanup();
		ShowRedAlert(false);
	}

	private void OnClose()
	{
		Close();
		// The context is told about the cancel only through the close button; OnExit does not call
		// OnCancel.
		_context.OnCancel();
	}

	public override void OnEscapePressed()
	{
		// Escape first closes the crew-selection panel if it is open. Only when it is closed does
		// Escape fall through to the default panel handling.
		if(battleStations.crewPanel.Entered)
		{
			battleStations.crewPanel.OnCloseClick();
		}
		else
		{
			base.OnEscapePressed();
		}
	}

	private void OnDifficultyChange(int direction)
	{
		_currentMasteryLevel = MasteryUtils.AdjacentMastery(_currentMasteryLevel, direction);
		difficultyTitle.text = MasteryUtils.ToLocalizedName(_currentMasteryLevel);
		difficultyIcon.sprite = _difficultiesInOrder[(int)_currentMasteryLevel];
		// A level counts as locked if either the quest's own entry for it or MasteryUtils says so.
		// A locked level still updates the opponent and cost, but the engage button is disabled.
		var locked = CurrentDifficultyLocked();
		lockedIcon.SetVisible(locked);
		UpdateOpponents();
		var stimpack = Account.Instance.character.stimpack;
		ImageRef energyIcon = new ImageRef("energy_icon", "atlas_stt_icons_info");
		var expected = ExpectedEnergyCost();
		// With an active stimpack, the button animates from the full cost to the discounted cost.
		// Without one, it shows only the discounted cost.
		if (stimpack != null && stimpack.IsActive)
		{
			engageBtn.SetAnimated(LanguageManager.Get("shipBattleStartBtn"), NormalEnergyCost().ToString(), expected.ToString(), energyIcon);
		}
		else
		{
			engageBtn.SetManual(LanguageManager.Get("shipBattleStartBtn"), expected.ToString(), energyIcon);
		}

		engageBtn.button.interactable = !locked;
	}

	/// <summary>
	/// Wraps the same discounted value as ExpectedEnergyCost into an Energy Cost for the purchase
	/// popup.
	/// </summary>
	private Cost ExpectedCost()
	{
		var level = _quest.masteryLevels[(int)_currentMasteryLevel];
		return new Cost(level.EnergyCostWithDiscount, Currency.Energy);
	}

	private int ExpectedEnergyCost()
	{
		var level = _quest.masteryLevels[(int)_currentMasteryLevel];
		return level.EnergyCostWithDiscount;
	}

	private int NormalEnergyCost()
	{
		var level = _quest.masteryLevels[(int)_currentMasteryLevel];
		return level.EnergyCostWithoutDiscount;
	}

	private bool CurrentDifficultyLocked()
	{
		return _quest.masteryLevels[(int)_currentMasteryLevel].locked ||
			MasteryUtils.LevelLocked(_currentMasteryLevel);
	}

	private void ShowEnergy(bool show)
	{
		if (engageBtn != null && engageBtn.costImage != null)
		{
			// The cost image is made transparent rather than deactivated, so the button keeps its
			// layout when no quest is set.
			engageBtn.costImage.ImageCom.color = show ? Color.white : Color.clear;
		}
		if (energyBalance != null)
		{
			energyBalance.gameObject.SetActive(show);
		}
	}

	private void ShowRedAlert(bool show)
	{
		if (redAlertBits != null)
		{
			redAlertBits.SetActive(show);
		}
	}

	private void UpdateOpponents()
	{
		opponentItem.SetQuest(_quest.masteryLevels[(int)_currentMasteryLevel].opponent);
	}

	private void OnOpponentClick()
	{
		// The popup charges the discounted energy cost. On completion, a full roster starts the
		// battle at once; otherwise a confirmation warns about empty station slots but still lets
		// the player start.
		var expected = ExpectedCost();
		PurchasePopupPanel.Build()
			.Cost(expected)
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
						.OnConfirm(() => { StartBattle(); })
						.Show();
				}
			})
			.Show();
	}

	private void ResetAnimation()
	{
		// Play, Sample and Stop pose the UI at the first frame of the start clip without leaving
		// it running.
		ani.Play("ShipBattlePreviewStart");
		ani.Sample();
		ani.Stop();
	}

	private void StartBattle()
	{
		if (_quest != null)
		{
			// The roster ids are null when there is no battleStations component or it has no
			// roster.
			var customRosterIds = battleStations == null ? null : battleStations.Roster?.IdStringFromRoster();
			// The request is sent only when there is a quest, but the fade, music and animation
			// below run either way.
			ShipBattleMessages.StartForQuest(_quest.id, _currentMasteryLevel, customRosterIds, OnShipBattleStart, OnShipBattleError);
		}

		statsCanvas.DOFade(0f, 1f);
		battleStations.CloseCrewSelect();
		// The integer overload of Random.Range excludes the maximum, so the index falls between 0
		// and Length minus 1.
		var soundIndex = Random.Range(0, battleMusic.Length);
		UISoundMgr.PlayMusic(battleMusic[soundIndex], true, true);
		ani.Play("ShipBattlePreviewStart");
		// The loading clip is queued behind the start clip; LoadBattle waits only for the start
		// clip to finish.
		ani.PlayQueued("ShipBattlePreviewLoading");
		energyAndTitleGroup.DOFade(0f, 1f);
		UISoundMgr.PlayClip(redAlertSound);
		// The UI stays locked until LoadBattle unlocks it, or until the error handler does.
		UIMgr.Instance.LockUIQuiet();
	}

	private bool HasFullBattleStations()
	{
		Character character = Account.Instance.character;
		var ship = character.CurrentShip;
		var roster = character.battleStations;
		int targetCrewCount = ship.battleStations.Length;
		// For example, a ship with 3 stations and 2 assigned crew returns false, which leads to
		// the empty-slot confirmation.
		return roster.CrewCount >= targetCrewCount;
	}

	private void OnShipBattleStart(NetMsg.Response response)
	{
		_battle = new ShipBattle.Battle();
		response.DeserializeInto("ship_battle", _battle);
		StartCoroutine(LoadBattle());
	}

	private void OnShipBattleError(NetMsg.Response response)
	{
		ResetAnimation();
		ErrorPanel.DoStandardErrorUnlockUI(response);
	}

	private IEnumerator LoadBattle()
	{
		// Waiting here lets the start clip finish before the battle panel replaces this one.
		while (ani.IsPlaying("ShipBattlePreviewStart"))
		{
			yield return null;
		}

		// The panel load begins before the shot setup, so the two proceed together; the loop below
		// then waits for whichever finishes last.
		var panelLoad = UIMgr.Instance.LoadPanel(typeof(ShipBattlePanel));

		yield return StartCoroutine(TelveVia.BattleShotManager.LoadSetup(_battle, TelveVia.FeatureSetup.currentSetup));
		_battle.preloaded = true;

		while (!panelLoad.IsLoaded)
		{
			yield return null;
		}

		// The UI is unlocked before the battle panel opens, undoing LockUIQuiet from StartBattle.
		UIMgr.Instance.IsUILocked = false;
		ShipBattlePanel.Open(_battle, _context);
		Close();
	}

	private void UpdateStats()
	{
		shieldsStat.Set(BattleStat.StatType.Shields, _ship.shields, false, false);
		hullStat.Set(BattleStat.StatType.Hull, _ship.hull, false, false);
		attackStat.Set(BattleStat.StatType.Attack, _ship.attack, true, true);
		accuracyStat.Set(BattleStat.StatType.Accuracy, _ship.accuracy, true, true);
		evasionStat.Set(BattleStat.StatType.Evasion, _ship.evasion, true, true);
	}

    private void ShowPlayerInfo()
    {
        ItemInfoPopup.ShowShip(_ship, 0);
    }

    /// <summary>
    /// Only the first three sprites go into the difficulty array; locked is not read here.
    /// </summary>
    [System.Serializable]
	public class DifficultyLevelSprites
	{
		public Sprite standard;
		public Sprite elite;
		public Sprite epic;
		public Sprite locked;
	}
#pragma warning restore 0169, 0414, 0649
}
