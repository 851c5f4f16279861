/*
 * One timeline node, set up either as a quest through Set or as a dispute resolution marker
 * through SetResolution. Set stores the quest, mastery and state, clears the resume and dispute
 * flags, styles the node and registers a tutorial id that OnDestroy deregisters. The display calls
 * SetStartDispute, SetResumeMission or ShowVote after Set. OnClick checks, in order, for a locked
 * node, a resolution node without a faction, a pending dispute start and a forced resume, and
 * otherwise opens the quest popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class TimelineQuestItem : MonoBehaviour
{
	public enum QuestState
	{
		complete,
		current,
		locked,
	}

	public Button                btn;
	public WebSprite             questPreview;
	public GameObject            newGroup;
	public GameObject            starGroup;
	public Image                 bg;
	public UIPulse               pulse;
	public UIPulse               highlightPulse;
	public StarDisplay[]         starDisplays;
	public WebSprite             factionImg;
	public Image                 questionImg;
	public Image                 nodeIcon;
	public GameObject            voteGroup;

	private Timeline.ReplayableQuest _quest;
	private Quest.MasteryLevel   _mastery;
	/// <summary>
	/// Set by SetResumeMission. When true, a click continues the mission instead of opening a
	/// popup.
	/// </summary>
	private bool                 _forceResumeMission;
	/// <summary>
	/// Zero means there is no dispute to start.
	/// </summary>
	private int                  _startDisputeId;
	private Faction              _faction;
	private bool                 _isResolution;
	private bool                 _isResolutionReady;
	private string               _tutorialId;

	private QuestState           _state;

	public QuestState State
	{
		get { return _state; }
	}

	public Timeline.ReplayableQuest Quest
	{
		get { return _quest; }
	}

	/// <summary>
	/// The highlight stays hidden until DoPulse turns it on.
	/// </summary>
	void Awake()
	{
		highlightPulse.gameObject.SetActive(false);
	}

	void Start()
	{
		btn.onClick.AddListener(OnClick);
	}
	
	private void OnDestroy()
	{
		// The id is set only after Set has run. The exists check avoids touching the manager when
		// it is already gone.
		if (string.IsNullOrEmpty(_tutorialId) == false && TutorialManager.exists)
			TutorialManager.instance.DeregisterTutorialID(_tutorialId);
	}
	
	/// <summary>
	/// q must be non-null because its symbol is read for the tutorial id.
	/// </summary>
	public void Set(Timeline.ReplayableQuest q, Quest.MasteryLevel mastery, QuestState state)
	{
		_quest                = q;
		_mastery              = mastery;
		_forceResumeMission   = false;
		_startDisputeId       = 0;
		_state                = state;

		factionImg.gameObject.SetActive(false);
		questionImg.gameObject.SetActive(false);

		UpdateUI();

		_tutorialId = "quest:"+_quest.symbol;
		TutorialManager.instance.RegisterTutorialID(_tutorialId, btn.gameObject);
	}

	public void SetStartDispute(int disputeId)
	{
		_startDisputeId = disputeId;
	}

	public void SetResumeMission()
	{
		// A locked node ignores this. Otherwise it is styled like a current node and a click will
		// continue the mission.
		if (_state == QuestState.locked)
			return;

		bg.color = UIConfig.UIColor.Orange;
		starGroup.gameObject.SetActive(false);
		newGroup.gameObject.SetActive(true);
		questPreview.ImageCom.color = Color.white;
		_forceResumeMission = true;
	}

	public void ShowVote()
	{
		if (voteGroup != null)
			voteGroup.SetActive(true);
	}

	private void UpdateUI()
	{
		switch (_state)
		{
			case QuestState.complete:
				bg.color = UIConfig.UIColor.Blue;
				starGroup.gameObject.SetActive(true);
				newGroup.gameObject.SetActive(false);
				if (_quest != null)
				{
					// starDisplays.Length is passed as the maximum number of stars available.
					ShowStars(_quest.Stars(_mastery, starDisplays.Length));
				}
				questPreview.ImageCom.color = Color.white;
				nodeIcon.color              = Color.white;
				break;
			case QuestState.current:
				bg.color = UIConfig.UIColor.Orange;
				starGroup.gameObject.SetActive(false);
				newGroup.gameObject.SetActive(true);
				questPreview.ImageCom.color = Color.white;
				nodeIcon.color              = Color.white;
				break;
			case QuestState.locked:
				bg.color = UIConfig.UIColor.GrayDark;
				starGroup.gameObject.SetActive(false);
				newGroup.gameObject.SetActive(false);
				questPreview.ImageCom.color = UIConfig.UIColor.GrayDark;
				nodeIcon.color              = UIConfig.UIColor.Gray;
				break;
		}

		if (_quest != null)
			questPreview.ImageRef       = _quest.timeline_icon;
	}

	private void ShowStars(int count)
	{
		for (int i = 0; i < starDisplays.Length; ++i)
		{
			// For example, a count of 2 with 3 displays turns on the first two.
			starDisplays[i].SetActive((i < count));
		}
	}

	private void CloseDisputePanel()
	{
		UIMgr.Instance.ClosePanel<QuestPopup>();
		UIMgr.Instance.ClosePanel<DisputePanel>();
	}

	private void ReOpenDisputePanel()
	{
		UIMgr.Instance.GotoPanel(typeof(DisputePanel));
	}

	private void OnClick()
	{
		// Handle locked quests
		if (_state == QuestState.locked)
		{
			// No selection handler is passed, so the popup for a locked node can only inform the
			// player or warp.
			QuestPopup.Build()
				.CurrentQuest(_quest)
				.MasteryLevel(_mastery)
				.State(_state)
				.OnWarp(CloseDisputePanel)
				.OnWarpComplete(ReOpenDisputePanel)
				.OnSelected(null)
				.Show();

			return;
		}
	
		Mission mission = null;
		if (_quest != null)
			mission = _quest.GetMission();

		// Handle future states
		if (_isResolution && _faction == null)
		{
			var msg = _isResolutionReady ? "DisputeVictoryReady" : "DisputeVictoryIncomplete";
			ConfirmationPopupPanel.Build()
				.UseBigConfirm(true)
				.Title(LanguageManager.Get("DisputeEpisodeVictory"))
				.Message(LanguageManager.Get(msg))
				.Show();
		}
		else if (_startDisputeId != 0)
		{
			QuestPopup.Build()
				.CurrentQuest(_quest)
				.MasteryLevel(_mastery)
				.State(_state)
				.OnWarp(CloseDisputePanel)
				.OnWarpComplete(ReOpenDisputePanel)
				.OnSelected(fullQuest => StartDispute(_startDisputeId))
				.Show();
		}
		else if (_forceResumeMission || (_quest == null && mission != null))
		{
			mission.Continue(null);
		}
		// Open the quest popup	
		else if (_quest != null)
		{
			QuestPopup.Build()
				.CurrentQuest(_quest)
				.MasteryLevel(_mastery)
				.State(_state)
				.OnWarp(CloseDisputePanel)
				.OnWarpComplete(ReOpenDisputePanel)
				.OnSelected(fullQuest =>
				{
					// A quest that is still locked is the current unplayed step, so it advances
					// the mission. An unlocked quest is replayed.
					if (_quest.locked)
						StartQuest(fullQuest);
					else
						TravelAndReplayQuest(fullQuest);
				})
				.Show();
		}
	}

	/// <summary>
	/// Closes the panels and accepts the dispute on the server. On success it looks up the dispute,
	/// fetches its first mission and starts that mission's current quest.
	/// </summary>
	private void StartDispute(int disputeId)
	{
		UIMgr.Instance.ClosePanel<DisputePanel>();
		SectorMapPanel.instance.open = false;
		
		DisputeMessages.Accept(disputeId, (response) =>
		{
			var dispute = Account.Instance.character.FindDisputeById(disputeId);
			if (dispute != null)
			{
				dispute.FirstMission((firstMission) =>
				{
					if (firstMission.current_quest != null)
						StartQuest(firstMission.current_quest);
				});
			}
		}, ErrorPanel.DoStandardError);
	}

	/// <summary>
	/// Resumes the current quest of the mission that owns this node's quest. If that quest cannot
	/// be opened anywhere and the character is elsewhere, it first travels there and queues
	/// AfterTravelToQuest.
	/// </summary>
	private void StartQuest(Quest fullQuest)
	{
		UIMgr.Instance.ClosePanel<DisputePanel>();
		SectorMapPanel.instance.open = false;
		
		// Start the quest in the mission
		var mission = _quest.GetMission();
		if (mission != null && mission.current_quest != null)
		{
			if (!mission.current_quest.AllowOpenAnywhere() && Account.Instance.character.location.place != mission.current_quest.placeSymbol)
			{
				HUD.SetActionPendingTravel(mission.AfterTravelToQuest);
				MissionMessages.NavigateToPlace(mission.current_quest.placeSymbol, null, ErrorPanel.DoStandardError);
			}
			else
			{
				mission.current_quest.Resume(null);
			}
		}
	}

	private void TravelAndReplayQuest(Quest fullQuest)
	{
		// When the quest can be opened here, ReplayQuest closes the panels itself. In the travel
		// branch they are closed here and the replay waits until travel ends.
		if (fullQuest.AllowOpenAnywhere() || Account.Instance.character.location.place == fullQuest.placeSymbol)
		{
			ReplayQuest(fullQuest);
		}
		else
		{
			HUD.SetActionPendingTravel(() => ReplayQuest(fullQuest));
			MissionMessages.NavigateToPlace(fullQuest.placeSymbol, null, ErrorPanel.DoStandardError);
			UIMgr.Instance.ClosePanel<DisputePanel>();
			SectorMapPanel.instance.open = false;
		}
	}

	private void ReplayQuest(Quest fullQuest)
	{
		// When the quest UI cannot open at this mastery, nothing happens and the panels stay open.
		if (fullQuest.CanOpenUI(_mastery))
		{
			UIMgr.Instance.ClosePanel<DisputePanel>();
			SectorMapPanel.instance.open = false;
			fullQuest.OpenUI(_mastery);
		}
	}

	public void DoPulse()
	{
		highlightPulse.gameObject.SetActive(true);
		pulse.StartPulse();
		highlightPulse.StartPulse();
	}
	
	/// <summary>
	/// Turns the node into the resolution marker by hiding the background, new badge and stars. A
	/// question mark appears without a faction, orange when ready and gray otherwise. A faction
	/// replaces it with the faction icon.
	/// </summary>
	public void SetResolution(bool isResolutionReady = false, Faction faction = null)
	{
		_isResolution           = true;
		_isResolutionReady      = isResolutionReady;

		bg.gameObject.SetActive(false);
		newGroup.gameObject.SetActive(false);
		starGroup.gameObject.SetActive(false);
		questionImg.gameObject.SetActive(faction == null);
		factionImg.gameObject.SetActive(faction != null);

		if (isResolutionReady && faction == null)
			questionImg.color = UIConfig.UIColor.Orange;
		else if (faction != null)
		{
			_faction = faction;
			factionImg.ImageRef = faction.icon;
		}
		else
			questionImg.color = UIConfig.UIColor.Gray;
	}
}
