/*
 * Runs a conflict on screen: the player picks a crew member and one of the open challenges, the
 * choice goes to the server, and the returned result plays back as a chain of animations before
 * the next choices are worked out. When no choices remain, the conflict is completed on the
 * server, and on success the panel closes and a rewards screen opens. _step decides which input is
 * accepted and whether each animation callback may go on. _run is a counter that Refresh,
 * ChooseChallenge and OnExit raise, so callbacks from an earlier stage or a closed panel do
 * nothing. Open must set the progress and context before OnEnter reads them.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ConflictPanel : UIPanel
{
	/// <summary>
	/// Phases of the panel. Escape, crew selection, challenge buttons and modifier updates only act
	/// in Choosing. Each animation callback checks its own phase before moving on. Completing keeps
	/// CompleteConflict from sending a second request.
	/// </summary>
	private enum Step
	{
		Choosing,
		Sending,
		Filling,
		Rolling,
		Bonuses,
		Result,
		Completing
	}

	/// <summary>
	/// The node field needs 8 by 3, that is 24 nodes; OnEnter rebuilds the grid when it holds
	/// fewer.
	/// </summary>
	private const int GRID_WIDTH = 8;
	private const int GRID_HEIGHT = 3;

	public override UIMgr.LayerNames Layer
	{
		get { return UIMgr.LayerNames.Fullscreen; }
	}

	[Header("Header")]
	public TextMeshProUGUI titleTxt;
	public TextMeshProUGUI stageTxt;
	public WebSprite difficultyIcon;

	[Header("Challenges")]
	public ChallengeNodeField3d nodeField;
	public ConflictButton conflictButtonTemplate;
	public RectTransform conflictButtonRoot;

	[Header("Crew")]
	public CrewCard crewCardTemplate;
	public RectTransform crewCardRoot;

	[Header("Roll")]
	public CanvasGroup rollGroup;
	public AnimatedSlider skillSlider;
	public TextMeshProUGUI targetTxt;
	public ConflictChallengeRoll challengeRoll;
	public ConflictChallengeBonus challengeBonus;
	public ConflictChallengeResult challengeResult;
	public Button skipBtn;
	public AudioClip bonusLineClip;

	[Header("Skill Icons")]
	public Skill[] skillKeys = new Skill[0];
	public Sprite[] skillSprites = new Sprite[0];

	[HideInInspector]
	public List<ConflictButton> conflictButtons = new List<ConflictButton>();
	[HideInInspector]
	public List<CrewCard> crewCards = new List<CrewCard>();

	private Conflict.ConflictProgress _conflict;
	private QuestContext _context;
	private Crew _selectedCrew;
	private Step _step;
	/// <summary>
	/// Generation counter. Async and animation callbacks capture it and do nothing if it has
	/// changed since.
	/// </summary>
	private int _run;
	/// <summary>
	/// Keeps the skip listener from being added again on each OnEnter.
	/// </summary>
	private bool _listening;
	private readonly List<Conflict.Challenge> _choices = new List<Conflict.Challenge>();
	private Conflict.ChallengeResult _result;

	public static void Open(Conflict.ConflictProgress progress, QuestContext context)
	{
		// Fields are set before Open because OnEnter reads them. A panel that is already entered
		// only refreshes. A null context becomes NullQuestContext, so later calls on _context need
		// no null check.
		UIMgr.Instance.EnsurePanel<ConflictPanel>(panel =>
		{
			panel._conflict = progress;
			panel._context = context ?? NullQuestContext.INSTANCE;
			if (panel.Entered)
			{
				panel.Refresh();
			}
			else
			{
				panel.Open();
			}
		});
	}

	protected override void Awake()
	{
		base.Awake();
		// Templates are hidden so they never show as entries; each clone activates itself in
		// EnsureButtons or EnsureCrewCards.
		if (conflictButtonTemplate != null)
		{
			conflictButtonTemplate.gameObject.SetActive(false);
		}
		if (crewCardTemplate != null)
		{
			crewCardTemplate.gameObject.SetActive(false);
		}
	}

	public Sprite FindSkillIcon(Skill skill)
	{
		for (int i = 0; i < skillKeys.Length && i < skillSprites.Length; i++)
		{
			if (skillKeys[i] == skill)
			{
				return skillSprites[i];
			}
		}
		return null;
	}

	public bool IsCrewSelected()
	{
		return _selectedCrew != null;
	}

	protected override void OnEnter()
	{
		Listen();
		if (SectorMapPanel.instance != null)
		{
			SectorMapPanel.instance.open = false;
		}

		titleTxt.text = _conflict.title;
		if (difficultyIcon != null)
		{
			difficultyIcon.ImageRef = MasteryUtils.ToIconRef(_conflict.mastery_level);
		}
		// Subscribed on every enter and removed in OnExit, so each entry adds exactly one handler.
		_conflict.OnModifierAdded += OnModifierAdded;

		if (rollGroup != null)
		{
			rollGroup.SetVisible(false);
		}
		ShowSkip(false);

		if (nodeField != null)
		{
			// A missing grid, or one with fewer than 24 nodes, is replaced by a new 8 by 3 grid.
			if (nodeField.nodes == null || nodeField.nodes.Length < GRID_WIDTH * GRID_HEIGHT)
			{
				nodeField.nodes = ChallengeNode3d.CreateGrid(nodeField.transform, GRID_WIDTH, GRID_HEIGHT);
			}
			if (nodeField.backgroundMats.Length > 0)
			{
				nodeField.SetupBackground(_conflict.StarBackground, _conflict.MaterialBundle);
			}
			nodeField.nodeFieldCamera.enabled = true;
		}

		// A fresh entry starts with no crew selected; Refresh keeps a selection only across
		// refreshes.
		_selectedCrew = null;
		Refresh();
	}

	protected override void OnExit()
	{
		// Raising the counter makes any pending server reply or animation callback stale, so none
		// of them reaches this closed panel.
		_run++;
		if (_conflict != null)
		{
			_conflict.OnModifierAdded -= OnModifierAdded;
			// With 0 as the id, only crew whose id is 0 would be flagged tired and all others are
			// cleared; outside an expedition the flags do not outlast the panel.
			SetTiredCrew(0);
		}
		if (nodeField != null)
		{
			nodeField.nodeFieldCamera.enabled = false;
		}
		for (int i = 0; i < crewCards.Count; i++)
		{
			crewCards[i].crew = null;
		}
		_selectedCrew = null;
		_result = null;
		_choices.Clear();
	}

	public override void OnEscapePressed()
	{
		// Escape is ignored while a choice is being sent, animated or completed.
		if (_step != Step.Choosing)
		{
			return;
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
		if (skipBtn != null)
		{
			skipBtn.onClick.AddListener(OnSkipClick);
		}
	}

	// the challenges the player may take on next: the one the server holds open, the start, or the next ones on the path
	private void ComputeChoices()
	{
		// The cases are checked in order. A finished conflict gives no choices. A result still
		// open on the server gives only its own challenge. No completed result yet gives the
		// starting challenge. A failed last result gives nothing. Otherwise the choices are the
		// children of the last challenge, so a success whose challenge has 2 children offers 2
		// buttons. An empty list makes Refresh complete the conflict.
		_choices.Clear();
		if (_conflict.IsComplete())
		{
			return;
		}
		// An index outside the results list means no result is still open.
		int current = _conflict.GetCurrentResultIndex();
		if (current >= 0 && current < _conflict.results.Count)
		{
			Conflict.Challenge open = _conflict.results[current].GetChallenge();
			if (open != null)
			{
				_choices.Add(open);
			}
			return;
		}
		Conflict.ChallengeResult last = _conflict.GetLastCompletedResult();
		if (last == null)
		{
			if (_conflict.StartingChallenge != null)
			{
				_choices.Add(_conflict.StartingChallenge);
			}
			return;
		}
		if (!last.success)
		{
			return;
		}
		Conflict.Challenge lastChallenge = last.GetChallenge();
		for (int i = 0; lastChallenge != null && i < lastChallenge.childChallenges.Count; i++)
		{
			_choices.Add(lastChallenge.childChallenges[i]);
		}
	}

	private void Refresh()
	{
		// Raising the counter stops any animation chain still running before the panel goes back
		// to choosing.
		_run++;
		_step = Step.Choosing;
		_result = null;
		ShowSkip(false);
		if (rollGroup != null)
		{
			rollGroup.SetVisible(false);
		}

		ComputeChoices();
		SetTiredCrew(_conflict.tired_crew_id);
		UpdateCrewCards();
		ShowNodeField();

		// No choices left means the conflict is over, by success or failure, so it is completed
		// instead of drawn.
		if (_choices.Count == 0)
		{
			HideButtons();
			CompleteConflict();
			return;
		}

		// The stage label comes from the grid column of the first choice only.
		Conflict.Stage stage = _conflict.FindStage(_choices[0].grid_x);
		if (stageTxt != null)
		{
			stageTxt.text = stage != null ? stage.text : string.Empty;
		}
		// Buttons past the number of choices are hidden.
		EnsureButtons(_choices.Count);
		for (int i = 0; i < conflictButtons.Count; i++)
		{
			bool used = i < _choices.Count;
			conflictButtons[i].gameObject.SetActive(used);
			if (used)
			{
				conflictButtons[i].Show(_conflict, _choices[i]);
				conflictButtons[i].DoEnterAnimation();
			}
		}
		if (nodeField != null)
		{
			nodeField.SelectChallenges(true, _choices.ToArray());
		}

		// The earlier selection is applied again, so cards, button slots and node icons update. It
		// is kept only if that crew is still in _conflict.crew; otherwise the selection is
		// cleared.
		Crew keep = _selectedCrew;
		_selectedCrew = null;
		SelectCrew(keep != null && System.Array.IndexOf(_conflict.crew, keep) >= 0 ? keep : null);
	}

	private void UpdateCrewCards()
	{
		Crew[] crew = _conflict.crew;
		EnsureCrewCards(crew.Length);
		for (int i = 0; i < crewCards.Count; i++)
		{
			// A null slot in the crew array hides its card.
			bool used = i < crew.Length && crew[i] != null;
			crewCards[i].gameObject.SetActive(used);
			crewCards[i].crew = used ? crew[i] : null;
		}
	}

	// outside an expedition the crew who took on the last challenge is tired, which the skill modifier counts
	private void SetTiredCrew(int tiredCrewId)
	{
		// On an expedition, tired flags are left as they are. Otherwise the crew whose id matches
		// is flagged tired and every other crew member is cleared.
		Mission mission = Account.Instance.character.GetMissionById(_conflict.mission_id);
		if (mission != null && mission.IsExpedition)
		{
			return;
		}
		Crew[] crew = _conflict.crew;
		for (int i = 0; i < crew.Length; i++)
		{
			if (crew[i] != null)
			{
				crew[i].SetTiredQuiet(crew[i].id == tiredCrewId);
			}
		}
	}

	private void ShowNodeField()
	{
		if (nodeField == null)
		{
			return;
		}
		// Once any result exists the field shows the path taken; before that it shows the
		// challenges against the whole crew.
		if (_conflict.results.Count > 0)
		{
			nodeField.ShowConflictProgress(_conflict);
		}
		else
		{
			nodeField.ShowChallenges(_conflict, _conflict.crew);
		}
	}

	private void EnsureButtons(int count)
	{
		while (conflictButtons.Count < count)
		{
			// Clones go under crewCardRoot's counterpart conflictButtonRoot, or under the
			// template's parent. index is copied per clone, so each listener keeps the slot it was
			// made for.
			ConflictButton button = Instantiate(conflictButtonTemplate, conflictButtonRoot != null ? (Transform)conflictButtonRoot : conflictButtonTemplate.transform.parent);
			int index = conflictButtons.Count;
			button.gameObject.SetActive(true);
			button.button.onClick.AddListener(() => OnConflictButtonClick(index));
			// A crew card dropped on this button's slot selects that crew and chooses this
			// button's challenge.
			button.crewCardSlot.OnDropped += dropped => OnCrewDropped(index, dropped);
			conflictButtons.Add(button);
		}
	}

	private void EnsureCrewCards(int count)
	{
		while (crewCards.Count < count)
		{
			CrewCard card = Instantiate(crewCardTemplate, crewCardRoot != null ? (Transform)crewCardRoot : crewCardTemplate.transform.parent);
			int index = crewCards.Count;
			card.gameObject.SetActive(true);
			card.button.onClick.AddListener(() => OnCrewCardClick(index));
			crewCards.Add(card);
		}
	}

	private void HideButtons()
	{
		for (int i = 0; i < conflictButtons.Count; i++)
		{
			conflictButtons[i].gameObject.SetActive(false);
		}
	}

	private void SelectCrew(Crew crew)
	{
		// Selection only changes while choosing, so clicks during sending or playback do nothing.
		if (_step != Step.Choosing)
		{
			return;
		}
		_selectedCrew = crew;
		for (int i = 0; i < crewCards.Count; i++)
		{
			crewCards[i].selected = crew != null && crewCards[i].crew == crew;
		}
		for (int i = 0; i < conflictButtons.Count && i < _choices.Count; i++)
		{
			conflictButtons[i].UpdateCardSlot(crew, _conflict.mastery_level);
		}
		if (nodeField != null)
		{
			// With no crew selected, the icons are worked out for the whole crew.
			nodeField.UpdateChallengeIcons(crew != null ? new Crew[] { crew } : _conflict.crew);
		}
	}

	private void OnCrewCardClick(int index)
	{
		Crew crew = crewCards[index].crew;
		// Clicking the card that is already selected clears the selection.
		SelectCrew(crew == _selectedCrew ? null : crew);
	}

	private void OnCrewDropped(int buttonIndex, GameObject dropped)
	{
		// The parent lookup also finds the card when the drop lands on one of its child objects.
		CrewCard card = dropped.GetComponentInParent<CrewCard>();
		if (card == null || card.crew == null)
		{
			return;
		}
		SelectCrew(card.crew);
		OnConflictButtonClick(buttonIndex);
	}

	private void OnConflictButtonClick(int index)
	{
		// A click counts only while choosing, for a shown choice, and with a crew member selected.
		if (_step != Step.Choosing || index >= _choices.Count || _selectedCrew == null)
		{
			return;
		}
		Conflict.Challenge challenge = _choices[index];
		// A non-null lock description means this crew member may not take the challenge, so the
		// click is ignored.
		if (challenge.GetLockDescription(_selectedCrew) != null)
		{
			return;
		}
		ChooseChallenge(index, challenge, _selectedCrew);
	}

	private void ChooseChallenge(int index, Conflict.Challenge challenge, Crew crew)
	{
		// Sending blocks more input. The counter is raised and captured, so only this request's
		// reply may act.
		_step = Step.Sending;
		int run = ++_run;

		for (int i = 0; i < conflictButtons.Count && i < _choices.Count; i++)
		{
			conflictButtons[i].DoSelectAnimation(i == index);
		}
		ConflictButton button = conflictButtons[index];
		button.crewCard.crew = crew;
		button.crewCard.GetComponent<CanvasGroup>().SetVisible(true);
		// The crew's position in _conflict.crew is also its card's index, because UpdateCrewCards
		// fills cards in that order.
		int cardIndex = System.Array.IndexOf(_conflict.crew, crew);
		if (cardIndex >= 0 && cardIndex < crewCards.Count)
		{
			ChallengeCrewCard mover = crewCards[cardIndex].GetComponent<ChallengeCrewCard>();
			if (mover != null)
			{
				mover.AnimateTo(button.crewCardSlot.transform);
			}
		}

		// The UI stays locked until the server answers; both callbacks unlock it, the error one
		// through DoStandardErrorUnlockUI.
		UIMgr.Instance.IsUILocked = true;
		MissionMessages.ConflictChoice(_conflict.id, challenge.id, crew.id, response =>
		{
			UIMgr.Instance.IsUILocked = false;
			// A reply for an older run, or one that arrives after the panel closed, is dropped.
			if (run != _run || !Entered)
			{
				return;
			}
			// The character's active conflict, when set, replaces the local progress, so later
			// reads see the server's state.
			_conflict = Account.Instance.character.activeConflict ?? _conflict;
			Conflict.ChallengeResult result = _conflict.FindResultById(challenge.id);
			// With no result for this challenge, or one with crew 0, there is nothing to play, so
			// the panel returns to choosing.
			if (result == null || result.crew == 0)
			{
				Refresh();
				return;
			}
			PlayResult(result);
		}, response =>
		{
			ErrorPanel.DoStandardErrorUnlockUI(response);
			if (run == _run && Entered)
			{
				Refresh();
			}
		});
	}

	// the crew's own skill fills the bar, then the roll within the skill's range, then each bonus, then the outcome
	private void PlayResult(Conflict.ChallengeResult result)
	{
		// The counter is captured without being raised, so the whole chain of fill, roll, bonuses
		// and result stays valid until Refresh, OnExit or a new choice.
		_result = result;
		_step = Step.Filling;
		int run = _run;
		ShowSkip(true);
		SelectCrew(null);

		int difficulty = _conflict.GetTotalDifficulty(result.GetChallenge());
		if (targetTxt != null)
		{
			targetTxt.text = difficulty.ToString();
		}
		if (rollGroup != null)
		{
			rollGroup.SetVisible(true);
		}
		Slider slider = skillSlider.GetComponent<Slider>();
		slider.minValue = 0f;
		// The bar's top is the largest of 1, the difficulty and the final competency; with
		// difficulty 40 and competency 55 it is 55. The 1 keeps the range above zero.
		slider.maxValue = Mathf.Max(1, difficulty, result.competency);
		skillSlider.SetValue(0f);
		skillSlider.AnimateToValue(result.BaseCompetency(), () =>
		{
			// The chain goes on only if nothing refreshed or closed the panel and the step is
			// still Filling.
			if (run == _run && _step == Step.Filling)
			{
				PlayRoll(result);
			}
		});
	}

	private void PlayRoll(Conflict.ChallengeResult result)
	{
		_step = Step.Rolling;
		int run = _run;
		int baseCompetency = result.BaseCompetency();
		// The roll runs from base plus the minimum bonus to base plus the maximum bonus and lands
		// on base plus the rolled bonus. With base 30, minimum 0, maximum 20 and bonus 12, it
		// spans 30 to 50 and stops at 42.
		challengeRoll.Show(baseCompetency + result.min_competency_bonus, baseCompetency + result.max_competency_bonus, baseCompetency + result.competency_bonus, skillSlider, result.competency_bonus, () =>
		{
			if (run == _run && _step == Step.Rolling)
			{
				// The step changes before the first bonus, so the bonus callbacks pass their
				// Bonuses check.
				_step = Step.Bonuses;
				PlayBonus(result, 0);
			}
		});
	}

	private void PlayBonus(Conflict.ChallengeResult result, int index)
	{
		// The recursion ends past the last bonus; an empty list goes straight to the result.
		if (index >= result.bonuses_applied.Count)
		{
			ShowResult(result);
			return;
		}
		int run = _run;
		Conflict.Bonus bonus = result.bonuses_applied[index];
		challengeBonus.Show(result.GetChallenge(), bonus, skillSlider, bonus.value, () =>
		{
			if (run == _run && _step == Step.Bonuses)
			{
				PlayBonus(result, index + 1);
			}
		}, bonusLineClip);
	}

	private void ShowResult(Conflict.ChallengeResult result)
	{
		// The result phase has no skip, so the button is hidden.
		_step = Step.Result;
		int run = _run;
		ShowSkip(false);
		if (nodeField != null)
		{
			nodeField.ShowConflictProgress(_conflict);
		}
		challengeResult.Show(result, () =>
		{
			// After the outcome is shown, Refresh works out the next choices, or completes the
			// conflict if none are left.
			if (run == _run && Entered)
			{
				Refresh();
			}
		});
	}

	private void OnSkipClick()
	{
		// Skip acts only in the three animated steps; in any other step it does nothing.
		switch (_step)
		{
			case Step.Filling:
				skillSlider.SkipAnimation();
				break;
			case Step.Rolling:
				challengeRoll.Skip();
				break;
			case Step.Bonuses:
				challengeBonus.Skip();
				break;
		}
	}

	private void ShowSkip(bool show)
	{
		if (skipBtn != null)
		{
			skipBtn.gameObject.SetActive(show);
		}
	}

	private void OnModifierAdded(int challengeId, int modifier)
	{
		// Button texts and slots are updated only while choosing, and only for the choice whose id
		// matches.
		if (_step != Step.Choosing)
		{
			return;
		}
		for (int i = 0; i < conflictButtons.Count && i < _choices.Count; i++)
		{
			if (_choices[i].id == challengeId)
			{
				conflictButtons[i].Show(_conflict, _choices[i]);
				conflictButtons[i].UpdateCardSlot(_selectedCrew, _conflict.mastery_level);
			}
		}
	}

	/// <summary>
	/// A final status from the server decides success; otherwise it follows the last completed
	/// result, and no result counts as failure.
	/// </summary>
	private bool Succeeded()
	{
		if (_conflict.status == Conflict.ConflictStatus.Succeeded)
		{
			return true;
		}
		if (_conflict.status == Conflict.ConflictStatus.Failed)
		{
			return false;
		}
		Conflict.ChallengeResult last = _conflict.GetLastCompletedResult();
		return last != null && last.success;
	}

	private void CompleteConflict()
	{
		// Stops a second completion request while one is already under way.
		if (_step == Step.Completing)
		{
			return;
		}
		_step = Step.Completing;
		// The conflict, context and outcome are copied into locals, and the static ShowRewards
		// uses them after Close.
		Conflict.ConflictProgress conflict = _conflict;
		QuestContext context = _context;
		bool success = Succeeded();

		UIMgr.Instance.IsUILocked = true;
		MissionMessages.CompleteConflict(conflict.id, response =>
		{
			UIMgr.Instance.IsUILocked = false;
			var completion = new Conflict.ConflictCompleteResponse();
			response.DeserializeInto(completion);
			Close();
			ShowRewards(conflict, context, completion, success);
		}, response =>
		{
			// On error the step goes back to Choosing, so input and escape work again and a later
			// Refresh can retry completion.
			_step = Step.Choosing;
			ErrorPanel.DoStandardErrorUnlockUI(response);
		});
	}

	private static void ShowRewards(Conflict.ConflictProgress conflict, QuestContext context, Conflict.ConflictCompleteResponse completion, bool success)
	{
		// The narrative is the rewards text when it is non-empty, otherwise the conflict's own
		// text. Confirming resumes the quest context.
		RewardsPanel.Builder builder = RewardsPanel.Build()
			.Success(success)
			.Crew(conflict.crew)
			.FromQuestType(Quest.QuestType.ConflictQuest)
			.Rewards(completion.rewards)
			.NarrativeText(completion.rewards != null && !string.IsNullOrEmpty(completion.rewards.text) ? completion.rewards.text : conflict.text)
			.LevelRewards(completion.levelUpRewards)
			.ConflictProgress(completion)
			.QuestId(conflict.id)
			.OnConfirm(context.Resume);

		Mission mission = Account.Instance.character.GetMissionById(conflict.mission_id);
		if (mission != null && mission.IsExpedition)
		{
			builder.Expedition(mission.FindEventContentStrict<GameEvent.ExpeditionContent>());
		}
		// Replay is offered only after a success on a repeatable conflict: at a mastery picked
		// from the progress display, or at the same mastery through the secondary button.
		if (success && conflict.CanRepeat())
		{
			builder.MasteryProgress(completion.masteryProgress, mastery => Replay(conflict.id, context, mastery));
			builder.OnSecondaryConfirm(() => Replay(conflict.id, context, conflict.mastery_level));
		}
		builder.Show();
	}

	private static void Replay(int questId, QuestContext context, Quest.MasteryLevel mastery)
	{
		// The conflict info is fetched again, and the crew select panel opens with it at the
		// requested mastery.
		UIMgr.Instance.IsUILocked = true;
		MissionMessages.ConflictInfo(questId, response =>
		{
			UIMgr.Instance.IsUILocked = false;
			var quest = new Conflict.ConflictQuest();
			response.DeserializeInto(quest);
			ConflictCrewSelectPanel.Open(quest, context, mastery);
		}, ErrorPanel.DoStandardErrorUnlockUI);
	}
}
