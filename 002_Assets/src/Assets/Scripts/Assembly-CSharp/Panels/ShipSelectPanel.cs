/*
 * Lists the player's ships in either ordinary mode or skirmish-event mode. OpenForEvent stores the
 * difficulty and turns on event cosmetics before Open, and OnEnter clears them only when they were
 * not set. OnEnter asks the schematic manager to refresh and subscribes to BuildableShipsChanged.
 * Each refresh drops null entries and ships locked out of the event, wraps the rest as models,
 * sorts them with one of two comparers, and hands them to the virtual grid. The public handlers
 * show details, build a ship from schematics, switch ships or assign an event ship. Building locks
 * the UI until the response plays a sound, shows the reward popup and refreshes the list. OnExit
 * unsubscribes and clears event mode, so a later plain opening starts in standard mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using VirtualList;

public class ShipSelectPanel : UIPanel
{
#pragma warning disable 0169, 0414, 0649
	public VirtualGridList virtualShipList;
	public Button closeBtn;
	public CanvasGroup listGroup;
	public GameObject shipInfo;
	public Button detailsBack;
	public ShipPreviewItem detailsPreview;
	public Image headerColor;
	public TopHudBar currencyBar;
	public GameObject eventOffer;
	public EventModule eventModule;
	public WebSprite difficultyDisplayIcon;
	public TMPro.TextMeshProUGUI difficultyDisplayText;
	public TMPro.TextMeshProUGUI shipLockText;

	[Header("Sounds")]
	public AudioClip shipUpgradeSound;
	public AudioClip shipBuildSound;

	private static readonly Color32 EventHeaderColor = new Color32(255, 0, 153, 255);
	private static readonly Color32 StandardHeaderColor = new Color32(255, 255, 255, 255);

	private static readonly IComparer<ShipPreviewModel> SortShipMenu = new ShipMenuSorter();
	private static readonly IComparer<ShipPreviewModel> SortSkirmishMenu = new SkirmishMenuSorter();

	/// <summary>
	/// Set by UseEventCosmetics and cleared by ClearEventCosmetics. It selects the sorter, lockout
	/// filtering and where closing returns to.
	/// </summary>
	private bool _isEvent;
	/// <summary>
	/// Holds the difficulty key such as "normal", "elite" or "epic". It also indexes the event's
	/// lockouts and configs.
	/// </summary>
	private string _skirmishDifficulty;

	/// <summary>
	/// Orders the current ship first, then ships with a notification action, then owned ships, then
	/// higher PercentComplete. For example, with 80 and 30, Compare returns 30 - 80 = -50, so the
	/// ship at 80 sorts first.
	/// </summary>
	public class ShipMenuSorter : IComparer<ShipPreviewModel>
	{
		public int Compare(ShipPreviewModel x, ShipPreviewModel y)
		{
			if (x.IsCurrentShip && !y.IsCurrentShip)
			{
				return -1;
			}

			if (y.IsCurrentShip && !x.IsCurrentShip)
			{
				return 1;
			}

			if (x.IsNotificationAction && !y.IsNotificationAction)
			{
				return -1;
			}

			if (!x.IsNotificationAction && y.IsNotificationAction)
			{
				return 1;
			}

			if (x.IsOwned && !y.IsOwned)
			{
				return -1;
			}

			if (!x.IsOwned && y.IsOwned)
			{
				return 1;
			}

			return y.PercentComplete - x.PercentComplete;
		}
	}

	/// <summary>
	/// Reads the current event on every comparison. With no event or no skirmish content, every
	/// pair compares equal and List.Sort leaves no defined order. Otherwise the keys are, in turn:
	/// current ship, event bonus, notification action, ownership, rarity descending, then level
	/// descending.
	/// </summary>
	public class SkirmishMenuSorter : IComparer<ShipPreviewModel>
	{
		public int Compare(ShipPreviewModel x, ShipPreviewModel y)
		{
			var currentEvent = Account.Instance.character.GetCurrentEvent();
			if (currentEvent != null)
			{
				var skirmishContent = currentEvent.SkirmishContent;
				if (skirmishContent != null)
				{
					var currentResult = this._compareCurrentShip(x, y);
					if (currentResult != 0)
					{
						return currentResult;
					}

					var bonusResult = this._compareBonus(skirmishContent, x, y);
					if (bonusResult != 0)
					{
						return bonusResult;
					}

					var actionResult = this._compareAction(x, y);
					if (actionResult != 0)
					{
						return actionResult;
					}

					var ownershipResult = this._compareOwnership(x, y);
					if (ownershipResult != 0)
					{
						return ownershipResult;
					}

					var rarityResult = this._compareRarity(x, y);
					if (rarityResult != 0)
					{
						return rarityResult;
					}

					var levelResult = this._compareLevel(x, y);
					if (levelResult != 0)
					{
						return levelResult;
					}

					var shipInfoRarityResult = this._compareShipInfoRarity(x, y);
					if (shipInfoRarityResult != 0)
					{
						return shipInfoRarityResult;
					}
				}
			}

			return 0;
		}

		private int _compareCurrentShip(ShipPreviewModel x, ShipPreviewModel y)
		{
			if (x.IsCurrentShip && !y.IsCurrentShip)
			{
				return -1;
			}

			if (y.IsCurrentShip && !x.IsCurrentShip)
			{
				return 1;
			}

			return 0;
		}

		private int _compareBonus(GameEvent.SkirmishEventContent skirmishContent, ShipPreviewModel x, ShipPreviewModel y)
		{
			if (skirmishContent.HasBonus(x.ShipPreviewEntry.info.ship) && !skirmishContent.HasBonus(y.ShipPreviewEntry.info.ship))
			{
				return -1;
			}

			if (skirmishContent.HasBonus(y.ShipPreviewEntry.info.ship) && !skirmishContent.HasBonus(x.ShipPreviewEntry.info.ship))
			{
				return 1;
			}

			return 0;
		}

		private int _compareAction(ShipPreviewModel x, ShipPreviewModel y)
		{
			if (x.ShipPreviewEntry.IsNotificationAction() && !y.ShipPreviewEntry.IsNotificationAction())
			{
				return -1;
			}

			if (y.ShipPreviewEntry.IsNotificationAction() && !x.ShipPreviewEntry.IsNotificationAction())
			{
				return 1;
			}

			return 0;
		}

		private int _compareOwnership(ShipPreviewModel x, ShipPreviewModel y)
		{
			if (x.ShipPreviewEntry.characterShip != null && y.ShipPreviewEntry.characterShip == null)
			{
				return -1;
			}

			if (y.ShipPreviewEntry.characterShip != null && x.ShipPreviewEntry.characterShip == null)
			{
				return 1;
			}

			return 0;
		}

		private int _compareRarity(ShipPreviewModel x, ShipPreviewModel y)
		{
			var rarityX = x.ShipPreviewEntry.info.ship.rarity;
			var rarityY = y.ShipPreviewEntry.info.ship.rarity;
			if (rarityX > rarityY)
			{
				return -1;
			}

			if (rarityY > rarityX)
			{
				return 1;
			}

			return 0;
		}

		/// <summary>
		/// Unowned ships count as level 0, so an owned level-1 ship sorts ahead of an unowned one
		/// of equal rarity.
		/// </summary>
		private int _compareLevel(ShipPreviewModel x, ShipPreviewModel y)
		{
			var levelX = 0;
			if (x.ShipPreviewEntry.characterShip != null)
			{
				levelX = x.ShipPreviewEntry.characterShip.Level;
			}

			var levelY = 0;
			if (y.ShipPreviewEntry.characterShip != null)
			{
				levelY = y.ShipPreviewEntry.characterShip.Level;
			}

			if (levelX > levelY)
			{
				return -1;
			}

			if (levelY > levelX)
			{
				return 1;
			}

			return 0;
		}

		private int _compareShipInfoRarity(ShipPreviewModel x, ShipPreviewModel y)
		{
			if (x.ShipPreviewEntry.info.ship.rarity > y.ShipPreviewEntry.info.ship.rarity)
			{
				return -1;
			}

			if (y.ShipPreviewEntry.info.ship.rarity > x.ShipPreviewEntry.info.ship.rarity)
			{
				return 1;
			}

			return 0;
		}
	}

	public override UIMgr.LayerNames Layer => UIMgr.LayerNames.Fullscreen;

	public static void OpenForEvent(string skirmishDifficulty)
	{
		UIMgr.Instance.EnsurePanel<ShipSelectPanel>(panel =>
		{
			panel._skirmishDifficulty = skirmishDifficulty;
			// Event cosmetics are applied before Open, so OnEnter already sees _isEvent set and
			// leaves them in place.
			panel.UseEventCosmetics();
			panel.Open();
		});
	}

	protected override void OnEnter()
	{
		// The list is emptied and scrolled to the first item here. It stays empty until
		// BuildableShipsChanged fires or a build response calls RefreshList.
		this.HideDetails();
		this.ResetList();
		this.closeBtn.onClick.AddListener(this.OnClose);
		this.detailsBack.onClick.AddListener(this.HideDetails);

		ShipSchematicManager.instance.RequestSchematicsAndRefreshPreviewEntries();
		ShipSchematicManager.instance.BuildableShipsChanged += this.OnBuildableShipsChanged;

		// Only in ordinary mode does the panel hook the reward popup, so the character's popup
		// check runs after build animations finish.
		if (!this._isEvent)
		{
			this.ClearEventCosmetics();
			var specialPopup = SpecialRewardPopup.Get();
			specialPopup.PopupAnimationsComplete += this.CheckAskToChangeShipUponBuilding;
		}
	}

	protected override void OnExit()
	{
		this.ClearList();
		this.detailsPreview.CleanUp();

		ShipSchematicManager.instance.BuildableShipsChanged -= this.OnBuildableShipsChanged;
		var specialPopup = SpecialRewardPopup.Get();
		specialPopup.PopupAnimationsComplete -= this.CheckAskToChangeShipUponBuilding;
		// Clearing event mode here means the next Open that does not come through OpenForEvent
		// shows the standard header, hides the difficulty display and uses the ship-menu sorter.
		this.ClearEventCosmetics();
	}

	public void UseEventCosmetics()
	{
		this._isEvent = true;
		difficultyDisplayIcon.gameObject.SetActive(true);
		difficultyDisplayText.gameObject.SetActive(true);
		this.InitializeDifficulty();
		this.headerColor.color = EventHeaderColor;
		this.eventOffer.SetActive(true);
		var character = Account.Instance.character;
		var eventApiInfo = character.GetCurrentEvent();
		this.eventModule.SetUp(eventApiInfo);
		this.currencyBar.Open(true);
	}

	private void ClearEventCosmetics()
	{
		this._isEvent = false;
		difficultyDisplayIcon.gameObject.SetActive(false);
		difficultyDisplayText.gameObject.SetActive(false);
		this.headerColor.color = StandardHeaderColor;
		this.eventOffer.SetActive(false);
		this.currencyBar.Close();
	}

	private void InitializeDifficulty()
	{
		// An unknown key leaves the difficulty text and icon as they were. The same key is then
		// used to look up the lockouts.
		switch (this._skirmishDifficulty)
		{
			case "normal":
				this.difficultyDisplayText.text = LanguageManager.Get("SkirmishNormal");
				this.difficultyDisplayIcon.ImageRef = MasteryUtils.ToIconRef(Quest.MasteryLevel.Standard);
				break;
			case "elite":
				this.difficultyDisplayText.text = LanguageManager.Get("SkirmishElite");
				this.difficultyDisplayIcon.ImageRef = MasteryUtils.ToIconRef(Quest.MasteryLevel.Elite);
				break;
			case "epic":
				this.difficultyDisplayText.text = LanguageManager.Get("SkirmishEpic");
				this.difficultyDisplayIcon.ImageRef = MasteryUtils.ToIconRef(Quest.MasteryLevel.Epic);
				break;
		}

		var currentEvent = Account.Instance.character.GetCurrentEvent();
		if (currentEvent != null && currentEvent.IsSkirmishPhase)
		{
			var skirmishContent = currentEvent.SkirmishContent;

			var lockouts = skirmishContent.lockouts[this._skirmishDifficulty];
			// The lockout's minimum and maximum are filled into the localized difficulty
			// description.
			this.shipLockText.text = LanguageManager.Get("skirmishEventDifficultyDesc", lockouts.min, lockouts.max);
		}
	}

	private void ResetList()
	{
		this.virtualShipList.CenterOn(0);
		this.ClearList();
	}

	private void ClearList()
	{
		this.virtualShipList.Clear();
	}

	private void OnBuildableShipsChanged()
	{
		this.RefreshList();
	}

	private void RefreshList()
	{
		var entries = ShipSchematicManager.instance.GetShipPreviewEntries();
		// Both stay null outside event mode, or when the event is not in its skirmish phase; then
		// no ship is filtered as locked out.
		GameEvent.SkirmishEventContent.SkirmishEventConfig eventSpecificConfig = null;
		GameEvent.SkirmishEventContent eventSpecificContent = null;
		if (this._isEvent)
		{
			var character = Account.Instance.character;
			var currentEvent = character.GetCurrentEvent();
			if (currentEvent != null && currentEvent.IsSkirmishPhase)
			{
				eventSpecificContent = currentEvent.SkirmishContent;
				eventSpecificConfig = eventSpecificContent.configs[this._skirmishDifficulty];
			}
		}

		var models = new List<ShipPreviewModel>();
		for (int i = 0; i < entries.Count; i++)
		{
			ShipSchematicManager.ShipPreviewEntry entry = entries[i];
			if (entry == null || entry.info == null)
			{
				continue;
			}

			if (this._isEvent && eventSpecificContent != null)
			{
				// Ships locked out at this difficulty are left out of the list entirely rather
				// than shown as disabled.
				var lockedOut = eventSpecificContent.IsShipLockedOut(this._skirmishDifficulty, entry.info.ship);
				if (lockedOut)
				{
					continue;
				}
			}

			ShipPreviewModel item = new ShipPreviewModel(entry, this, eventSpecificConfig);
			models.Add(item);
		}

		// The sorter is picked from _isEvent at each refresh, so it follows the mode current at
		// that moment.
		models.Sort(this.ShipSorter);
		this.virtualShipList.SetSource(new SimpleSource<ShipPreviewModel, ShipPreviewItem>(models));
	}

	private IComparer<ShipPreviewModel> ShipSorter
	{
		get
		{
			if (this._isEvent)
			{
				return SortSkirmishMenu;
			}

			return SortShipMenu;
		}
	}

	private void HideDetails()
	{
		this.shipInfo.SetActive(false);
		this.listGroup.SetVisible(true);
	}

	public void OnShowDetails(ShipPreviewModel previewModel)
	{
		this.detailsPreview.Set(previewModel);
		this.shipInfo.SetActive(true);
		this.listGroup.SetVisible(false);
	}

	public void OnBuildShip(ShipSchematicInfo info)
	{
		Character character = Account.Instance.character;
		// Uses the smallest stack of the schematic item. With no such item, nothing is sent and
		// the UI stays unlocked.
		Item found = character.FindSmallestStack(info.id);
		if (found == null)
		{
			return;
		}

		UIMgr.Instance.IsUILocked = true;
		ShipSchematicMessages.GainShip(found.id, this.OnBuildShipResponse, ErrorPanel.DoStandardErrorUnlockUI);
	}

	public void OnChangeShips(Ship ship)
	{
		this.Close();
		// No UI lock is taken here, so failures use the error handler without the unlock step.
		// Success calls Close a second time.
		ShipMessages.Switch(ship.id, response => this.Close(), ErrorPanel.DoStandardError);
	}

	/// <summary>
	/// The panel closes whether or not a request is sent. On success, the dashboard opens at the
	/// same difficulty; _skirmishDifficulty is not cleared by OnExit, so the callback still reads
	/// it after Close.
	/// </summary>
	public void OnAssignEventShip(Ship ship)
	{
		var currentEvent = Account.Instance.character.GetCurrentEvent();
		if (currentEvent != null && currentEvent.IsSkirmishPhase)
		{
			var skirmishContent = (GameEvent.SkirmishEventContent)currentEvent.content;
			if (skirmishContent != null)
			{
				UIMgr.Instance.IsUILocked = true;
				ShipMessages.ShipForEvent(ship.id, currentEvent.instance_id, currentEvent.opened_phase, this._skirmishDifficulty, response =>
				{
					UIMgr.Instance.IsUILocked = false;
					UIMgr.Instance.EnsurePanel<SkirmishEventDashboard>(p =>
					{
						p.Open();
						p.SetDifficulty(this._skirmishDifficulty);
					});
				}, ErrorPanel.DoStandardErrorUnlockUI);
			}
		}

		this.Close();
	}

	public void OnGetSchematics()
	{
		StoreFront.OpenLayout("crew", null);
	}

	private void OnBuildShipResponse(NetMsg.Response response)
	{
		// Unlocks the UI taken in OnBuildShip before the reward is shown.
		UIMgr.Instance.IsUILocked = false;
		Item.GainShipResponse reward = new Item.GainShipResponse();
		response.DeserializeInto(reward);
		Ship ship = reward.GetShip();
		// The popup is placed at screen origin with no rotation and scale 2, and the upgrade flag
		// picks both the sound and the popup style.
		var screenUV = new Vector3(0f, 0f, 0f);
		var endRot = new Vector3(0f, 0f, 0f);
		var endScale = 2f;
		if (reward.IsUpgrade())
		{
			UISoundMgr.PlayClip(this.shipUpgradeSound);
		}
		else
		{
			UISoundMgr.PlayClip(this.shipBuildSound);
		}

		var specialPopup = SpecialRewardPopup.Get();
		specialPopup.ShowShip(ship, screenUV, endRot, endScale, reward.IsUpgrade());
		// The list is rebuilt because building uses up schematics and may add or upgrade an owned
		// ship.
		this.RefreshList();
	}

	public void CheckAskToChangeShipUponBuilding()
	{
		var character = Account.Instance.character;
		character.PerformChainStateCheckForPopups();
	}

	private void OnClose()
	{
		// _isEvent is copied before Close because OnExit clears it through ClearEventCosmetics.
		// Only event mode reopens the skirmish dashboard at the stored difficulty.
		var wantsEventSkirmishReturn = this._isEvent;
		this.Close();
		if (wantsEventSkirmishReturn)
		{
			UIMgr.Instance.EnsurePanel<SkirmishEventDashboard>(p =>
			{
				p.Open();
				p.SetDifficulty(this._skirmishDifficulty);
			});
		}
	}
#pragma warning restore 0169, 0414, 0649
}
