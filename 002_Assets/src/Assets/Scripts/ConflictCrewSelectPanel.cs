/*
 * A full-screen team picker shown before a conflict quest starts. Open stores the quest, context
 * and mastery, then opens the panel. OnEnter fills the text, sets up the 3D challenge grid and
 * fills the slots with a first team, and each later slot change refreshes the grid icons and the
 * start button. Start sends the crew ids to the server with the UI locked, then opens the conflict
 * panel for the new active conflict, or leaves through the context's cancel.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class ConflictCrewSelectPanel : UIPanel
{
	[Serializable]
	public class Elements
	{
		public BuyButton startButton;
		public TextMeshProUGUI titleTxt;
		public TextMeshProUGUI descriptionTxt;
		public TextMeshProUGUI requirementsTxt;
		public TextMeshProUGUI cadetInfoTxt;
		public WebSprite difficultyIcon;
		public RewardScrollView rewardList;
	}

	/// <summary>
	/// If the node field has fewer than 8 * 3 = 24 nodes, SetupNodeField builds a new grid of this
	/// size.
	/// </summary>
	private const int GRID_WIDTH = 8;
	private const int GRID_HEIGHT = 3;

	public override UIMgr.LayerNames Layer
	{
		get { return UIMgr.LayerNames.Fullscreen; }
	}

	public Elements ui;
	public ChallengeNodeField3d nodeField;
	public ConflictCrewSlot crewSlotTemplate;
	public RectTransform crewSlotRoot;
	public int teamSize = 3;

	private readonly List<ConflictCrewSlot> _crewSlots = new List<ConflictCrewSlot>();
	private Conflict.ConflictQuest _quest;
	private QuestContext _context;
	private Quest.MasteryLevel _mastery;
	/// <summary>
	/// True while slots are filled by code, so OnSlotCrewChanged skips those changes and the team
	/// is refreshed only once, at the end.
	/// </summary>
	private bool _initializing;
	/// <summary>
	/// OnEnter runs on every opening, but this flag makes sure the start listener is added only
	/// once.
	/// </summary>
	private bool _listening;

	public static void Open(Conflict.ConflictQuest quest, QuestContext context, Quest.MasteryLevel mastery)
	{
		UIMgr.Instance.EnsurePanel<ConflictCrewSelectPanel>(panel =>
		{
			// If the panel is already showing, it is closed first so that its exit and enter steps
			// run again for the new quest.
			if (panel.Entered)
			{
				panel.Close();
			}
			panel._quest = quest;
			// A null context is replaced by NullQuestContext, so later OnCancel calls need no null
			// check.
			panel._context = context ?? NullQuestContext.INSTANCE;
			// An Invalid mastery level falls back to Standard.
			panel._mastery = mastery == Quest.MasteryLevel.Invalid ? Quest.MasteryLevel.Standard : mastery;
			panel.Open();
		});
	}

	protected override void Awake()
	{
		base.Awake();
		if (crewSlotTemplate != null)
		{
			crewSlotTemplate.gameObject.SetActive(false);
		}
	}

	protected override void OnEnter()
	{
		Listen();
		if (SectorMapPanel.instance != null)
		{
			SectorMapPanel.instance.open = false;
		}

		QuestMastery level = CurrentMasteryLevel();
		ui.titleTxt.text = _quest.name;
		ui.descriptionTxt.text = _quest.description;
		if (ui.requirementsTxt != null)
		{
			ui.requirementsTxt.text = _quest.crew_requirements != null ? _quest.crew_requirements.description : string.Empty;
		}
		if (ui.cadetInfoTxt != null)
		{
			ui.cadetInfoTxt.gameObject.SetActive(_quest.cadetChallenge);
			ui.cadetInfoTxt.text = _quest.cadet_crew_select_info ?? string.Empty;
		}
		if (ui.difficultyIcon != null)
		{
			ui.difficultyIcon.ImageRef = MasteryUtils.ToIconRef(_mastery);
		}
		if (ui.rewardList != null && level != null && level.rewards != null)
		{
			ui.rewardList.Set(level.AllRewards, false, true);
		}

		SetupNodeField();

		_initializing = true;
		List<Crew> initialCrew = InitialCrew();
		EnsureSlots(teamSize);
		for (int i = 0; i < _crewSlots.Count; i++)
		{
			_crewSlots[i].Init(_quest, i < initialCrew.Count ? initialCrew[i] : null);
		}
		_initializing = false;

		OnTeamChanged();
	}

	protected override void OnExit()
	{
		for (int i = 0; i < _crewSlots.Count; i++)
		{
			// Marks the crew picker in each slot as no longer entered.
			_crewSlots[i].selectCrewPanel.Entered = false;
		}
		if (nodeField != null)
		{
			nodeField.nodeFieldCamera.enabled = false;
		}
	}

	public override void OnEscapePressed()
	{
		// Escape first closes a crew picker that is open; only when none is open does it close the
		// panel and cancel through the context.
		for (int i = 0; i < _crewSlots.Count; i++)
		{
			if (_crewSlots[i].selectCrewPanel.Entered)
			{
				_crewSlots[i].selectCrewPanel.OnCloseClick();
				return;
			}
		}
		Close();
		_context.OnCancel();
	}

	private void Listen()
	{
		if (_listening)
		{
			return;
		}
		_listening = true;
		ui.startButton.button.onClick.AddListener(OnStartClick);
	}

	private QuestMastery CurrentMasteryLevel()
	{
		int index = (int)_mastery;
		// The mastery enum value is used as the index into masteryLevels; an index past the end
		// gives null, which leaves the start button locked.
		return _quest.masteryLevels != null && index < _quest.masteryLevels.Length ? _quest.masteryLevels[index] : null;
	}

	private void SetupNodeField()
	{
		if (nodeField == null)
		{
			return;
		}
		if (nodeField.nodes == null || nodeField.nodes.Length < GRID_WIDTH * GRID_HEIGHT)
		{
			nodeField.nodes = ChallengeNode3d.CreateGrid(nodeField.transform, GRID_WIDTH, GRID_HEIGHT);
		}
		for (int i = 0; i < nodeField.nodes.Length; i++)
		{
			nodeField.nodes[i].masteryLevel = _mastery;
		}
		// The background is set up only when the field has background materials.
		if (nodeField.backgroundMats.Length > 0)
		{
			nodeField.SetupBackground(_quest.StarBackground, _quest.MaterialBundle);
		}
		nodeField.nodeFieldCamera.enabled = true;
		// Challenges are shown first with an empty team; OnTeamChanged then updates the icons for
		// the real team.
		nodeField.ShowChallenges(_quest, new Crew[0], true);
	}

	private void EnsureSlots(int count)
	{
		// Slots are created once and kept; later openings reuse them and hide any past the
		// requested count.
		while (_crewSlots.Count < count)
		{
			ConflictCrewSlot slot = Instantiate(crewSlotTemplate, crewSlotRoot != null ? (Transform)crewSlotRoot : crewSlotTemplate.transform.parent);
			slot.gameObject.SetActive(true);
			// The slot variable is declared inside the loop, so each callback reports its own
			// slot.
			slot.OnCrewChanged = crew => OnSlotCrewChanged(slot, crew);
			_crewSlots.Add(slot);
		}
		for (int i = 0; i < _crewSlots.Count; i++)
		{
			_crewSlots[i].gameObject.SetActive(i < count);
		}
	}

	// the team the player last sent, else the crew whose skills best cover the challenges
	private List<Crew> InitialCrew()
	{
		var result = new List<Crew>();
		Character character = Account.Instance.character;
		// Rebuilds the team from the quest's stored crew ids, skipping crew that are missing, not
		// eligible or already listed, and stopping at teamSize.
		for (int i = 0; _quest.crew != null && i < _quest.crew.Count && result.Count < teamSize; i++)
		{
			Crew crew = character.FindCrew(_quest.crew[i]);
			if (crew != null && IsEligible(crew) && !result.Contains(crew))
			{
				result.Add(crew);
			}
		}
		// The ranked fallback is used only when none of the stored crew can be used.
		if (result.Count > 0)
		{
			return result;
		}

		var candidates = new List<Crew>();
		for (int i = 0; i < character.crew.Count; i++)
		{
			if (IsEligible(character.crew[i]))
			{
				candidates.Add(character.crew[i]);
			}
		}
		// Compares c2 with c1, so the highest score comes first.
		candidates.Sort((c1, c2) => TeamScore(c2).CompareTo(TeamScore(c1)));
		for (int i = 0; i < candidates.Count && result.Count < teamSize; i++)
		{
			result.Add(candidates[i]);
		}
		return result;
	}

	private bool IsEligible(Crew crew)
	{
		if (crew == null || !crew.ActiveIdle)
		{
			return false;
		}
		return _quest.crew_requirements == null || _quest.crew_requirements.MeetsRequirements(crew);
	}

	private float TeamScore(Crew crew)
	{
		float score = 0f;
		for (int i = 0; i < _quest.challenges.Count; i++)
		{
			// Adds the crew's skill for every challenge, so a skill needed twice counts twice.
			// Example: skills A, A, B worth 100, 100 and 50 give 250, and with a modifier of 1.2
			// the score is 300.
			score += crew.GetSkillValue(_quest.challenges[i].skill, true);
		}
		return score * _quest.GetCrewSkillModifier(crew);
	}

	private void OnSlotCrewChanged(ConflictCrewSlot changed, Crew crew)
	{
		if (_initializing)
		{
			return;
		}
		if (crew != null)
		{
			for (int i = 0; i < _crewSlots.Count; i++)
			{
				// A crew member picked here is removed from any other slot, so each crew member
				// fills at most one slot; the flag stops that removal from calling back in.
				if (_crewSlots[i] != changed && _crewSlots[i].crewCard.crew == crew)
				{
					_initializing = true;
					_crewSlots[i].SetCrew(null);
					_initializing = false;
				}
			}
		}
		OnTeamChanged();
	}

	private Crew[] Team()
	{
		var team = new List<Crew>();
		for (int i = 0; i < _crewSlots.Count; i++)
		{
			// Hidden slots are left out even if they still hold a crew member.
			if (_crewSlots[i].gameObject.activeSelf && _crewSlots[i].crewCard.crew != null)
			{
				team.Add(_crewSlots[i].crewCard.crew);
			}
		}
		return team.ToArray();
	}

	private bool TeamComplete()
	{
		// Complete when the number of filled, visible slots equals the smaller of teamSize and the
		// slot count.
		return Team().Length == Mathf.Min(teamSize, _crewSlots.Count);
	}

	private void OnTeamChanged()
	{
		Crew[] team = Team();
		if (nodeField != null)
		{
			nodeField.UpdateChallengeIcons(team);
		}
		UpdateStartButton();
	}

	private void UpdateStartButton()
	{
		QuestMastery level = CurrentMasteryLevel();
		int cost = level != null ? level.EnergyCostWithDiscount : 0;
		// Cadet challenges show a cadet icon, and all others show the energy icon.
		ImageRef icon = _quest.cadetChallenge ? new ImageRef("cadet_icon") : new ImageRef("energy_icon", "atlas_stt_icons_info");
		ui.startButton.SetManual(LanguageManager.Get("Engage"), cost.ToString(), icon);

		// Start is enabled only when the mastery level exists and is unlocked, the mission is
		// active and the team is complete.
		bool locked = level == null || level.locked || MasteryUtils.LevelLocked(_mastery) || !_quest.IsMissionActive();
		ui.startButton.button.interactable = !locked && TeamComplete();
	}

	private void OnStartClick()
	{
		// Checks again, since the team may have changed after the button state was last set.
		if (!TeamComplete())
		{
			return;
		}
		Crew[] team = Team();
		int[] crewIds = new int[team.Length];
		for (int i = 0; i < team.Length; i++)
		{
			crewIds[i] = team[i].id;
		}

		// Kept in a local so the server reply uses the context of this attempt, even if Open has
		// changed the field in the meantime.
		QuestContext context = _context;
		// The UI stays locked until the server answers; the success callback unlocks it first.
		UIMgr.Instance.IsUILocked = true;
		MissionMessages.StartConflict(_quest.id, crewIds, _mastery, response =>
		{
			UIMgr.Instance.IsUILocked = false;
			// The new conflict is read from the account's active conflict, not from the response;
			// if there is none, the player leaves through the context's cancel.
			Conflict.ConflictProgress progress = Account.Instance.character.activeConflict;
			Close();
			if (progress != null)
			{
				ConflictPanel.Open(progress, context);
			}
			else
			{
				context.OnCancel();
			}
		}, ErrorPanel.DoStandardErrorUnlockUI);
	}
}
