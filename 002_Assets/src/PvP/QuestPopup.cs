/*
 * Popup describing a replayable quest at one mastery level, with stars, a difficulty icon,
 * rewards, warp buttons and an action button. Callers fill a Builder, whose Show obtains the panel
 * through EnsurePanel and copies the quest, mastery, state and callbacks into both the popup and
 * its WarpButtons before calling the popup's Show. For unlocked conflict and ship-battle quests,
 * Show locks the UI and requests the full quest; the response stores it for the action button and
 * uses it to choose the Engage or Travel label. Pressing the action button closes the popup and
 * then hands that full quest to the selection callback.
 */
using System;
using JalvoLio.Ads;
using Timeline;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class QuestPopup : UIPanel
{
	public WebSprite difficultyIcon;
	public TextMeshProUGUI questName;
	public WebSprite questPreview;
	public RewardScrollView rewardList;
	public RectTransform questInfo;

	public StarDisplay[] stars;

	public Button closeBtn;
	public WarpButtons warpButtons;
	public Button actionBtn;
	public TextMeshProUGUI actionTxt;

	public TopHudBar topHudBar;

	private ReplayableQuest _quest;
	private Quest.MasteryLevel _masteryLevel;
	private Action<Quest> _callback;

	private Quest _fullQuest;
	private TimelineQuestItem.QuestState _state;

	public override UIMgr.LayerNames Layer
	{
		get { return UIMgr.LayerNames.Popup; }
	}

	private void Start()
	{
		closeBtn.onClick.AddListener(Close);
		actionBtn.onClick.AddListener(OnActionClicked);
	}

	/// <summary>
	/// Indexes masteryLevels by the enum's numeric value, so the array order must match the
	/// MasteryLevel enum.
	/// </summary>
	public QuestMastery Mastery
	{
		get { return _quest.masteryLevels[(int)_masteryLevel]; }
	}

	/// <summary>
	/// Closes first, then passes _fullQuest, which only the server responses in Show assign.
	/// </summary>
	private void OnActionClicked()
	{
		Close();
		if (_callback != null)
		{
			_callback(_fullQuest);
		}
	}

	private void Show()
	{
		UpdateStars();
		UpdateMasteryIcon();
		UpdateRewards();

		VideoAds context = _quest.GetMission().IsCadetChallenge ? VideoAds.stt_cadet_warp : VideoAds.stt_rewarded_warp;
		bool adAvailable = AdContext.Default.CouldReserve(context);
		// The info panel widens to 1670 when a warp ad for this quest kind can be reserved, and is
		// 1150 otherwise.
		int panelWidth = adAvailable ? 1670 : 1150;
		questInfo.sizeDelta = new Vector2(panelWidth, questInfo.sizeDelta.y);
		warpButtons.Show();

		questName.text = _quest.name;
		questPreview.ImageRef = _quest.timeline_icon;

		string place = String.Empty;

		if(!_quest.locked)
		{
			switch(_quest.questType)
			{
				case Quest.QuestType.ConflictQuest:
					// The UI lock is released either in the response handler or by the error
					// handler passed with the request.
					UIMgr.Instance.IsUILocked = true;
					MissionMessages.ConflictInfo(_quest.id,
					response =>
					{
						UIMgr.Instance.IsUILocked = false;
						Conflict.ConflictQuest conflictQuestInfo = new Conflict.ConflictQuest();
						response.DeserializeInto(conflictQuestInfo);

						_fullQuest = conflictQuestInfo;

						// Engage is shown when the quest's place equals the character's current
						// place, otherwise Travel.
						place = conflictQuestInfo.placeSymbol;
						actionTxt.text = (place == Account.Instance.character.location.place) ? LanguageManager.Get("Engage") : LanguageManager.Get("Travel");
					},
					ErrorPanel.DoStandardErrorUnlockUI);
					break;
				case Quest.QuestType.ShipBattleQuest:
					UIMgr.Instance.IsUILocked = true;
					ShipBattleMessages.ReplayDescription(_quest.id,
					response =>
					{
						UIMgr.Instance.IsUILocked = false;
						Quest.ShipBattleQuest shipBattleQuestInfo = new Quest.ShipBattleQuest();
						response.DeserializeInto(shipBattleQuestInfo);

						_fullQuest = shipBattleQuestInfo;

						place = shipBattleQuestInfo.placeSymbol;
						actionTxt.text = (place == Account.Instance.character.location.place) ? LanguageManager.Get("Engage") : LanguageManager.Get("Travel");
					},
					ErrorPanel.DoStandardErrorUnlockUI);
					break;
			}
		}

		// Locked quests keep the button disabled, although their label is still set.
		actionBtn.interactable = _state != TimelineQuestItem.QuestState.locked;
		// This runs right after the request is sent; each response handler recomputes the label
		// from the quest's own place.
		actionTxt.text = (place == Account.Instance.character.location.place) ? LanguageManager.Get("Engage") : LanguageManager.Get("Travel");

		Open();
	}

	protected override void OnEnter()
	{
		base.OnEnter();
		topHudBar.Open(true);
	}

	protected override void OnExit()
	{
		base.OnExit();
		topHudBar.Close();
	}

	private void UpdateStars()
	{
		// Stars gives how many stars to light for this mastery and slot count, and the first that
		// many slots are shown: amount 2 with 3 slots lights slots 0 and 1.
		var amount = _quest.Stars(_masteryLevel, stars.Length);
		for (var i = 0; i < stars.Length; i++)
		{
			stars[i].SetActive(i < amount);
		}
	}

	private void UpdateMasteryIcon()
	{
		difficultyIcon.ImageRef = MasteryUtils.ToIconRef(_masteryLevel);
	}

	private void UpdateRewards()
	{
		// Item rewards, and item options inside choice rewards, get quantity 1 before the list is
		// displayed.
		var rewards = Mastery.AllRewards;
		for(var i = 0; i < rewards.Length; i++)
		{
			var reward = rewards[i];
			if (reward.type == Reward.Type.item)
			{
				reward.quantity = 1;
			}
			else if (reward.type == Reward.Type.choice && reward.potentialRewards != null)
			{
				for (var j = 0; j < reward.potentialRewards.Count; j++)
				{
					var choice = reward.potentialRewards[j];
					if (choice.type == Reward.Type.item)
					{
						choice.quantity = 1;
					}
				}
			}
		}
		rewardList.Set(rewards, false, true);
	}

    public static Builder Build()
    {
	    return new Builder();
    }

	public class Builder
	{
		private ReplayableQuest _quest;
		private TimelineQuestItem.QuestState _state;
		private Quest.MasteryLevel _mastery;
		private Action<Quest> _callback;
		private Action _onWarp;
		private Action _onWarpComplete;


		public Builder()
		{
		}

		public Builder CurrentQuest(ReplayableQuest quest)
		{
			_quest = quest;
			return this;
		}

		public Builder MasteryLevel(Quest.MasteryLevel mastery)
		{
			_mastery = mastery;
			return this;
		}

		public Builder OnSelected(Action<Quest> callback)
		{
			_callback = callback;
			return this;
		}

		public Builder OnWarp(Action callback)
		{
			_onWarp = callback;
			return this;
		}

		public Builder OnWarpComplete(Action callback)
		{
			_onWarpComplete = callback;
			return this;
		}

		public Builder State(TimelineQuestItem.QuestState state)
		{
			_state = state;
			return this;
		}

		public void Show()
		{
			UIMgr.Instance.EnsurePanel<QuestPopup>(OpenPanel);
		}

		private void OpenPanel(QuestPopup popup)
		{
			popup._quest = _quest;
			popup._masteryLevel = _mastery;
			popup._callback = _callback;
			popup._state = _state;

			popup.warpButtons._quest = _quest;
			popup.warpButtons._masteryLevel = _mastery;
			popup.warpButtons._state = _state;
			popup.warpButtons._onWarp = _onWarp;
			popup.warpButtons._onWarpComplete = _onWarpComplete;
			// No around-warp hook can be set through this builder, so it is always cleared here.
			popup.warpButtons._aroundWarp = null;


			popup.Show();
		}
	}
}
