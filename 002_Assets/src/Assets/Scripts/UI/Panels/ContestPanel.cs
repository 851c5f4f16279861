/*
 * Drives a full-screen crew contest between the player's chosen crew and a chosen gauntlet
 * opponent. On entry it shows the contest's two skills, the opponent card and the player's crew
 * list, and it keeps a once-per-second refresh countdown running. Picking a crew fills the player
 * card. Engage sends the contest request, and the server reply becomes a RollResults that
 * BeginContest reveals row by row. UpdateTotal sets playerWon from the final sums, and that flag
 * then steers EngageResults, ContinueFromPointGains and ShowDebuff. Revive and heal purchases send
 * the same server request with different flags and callbacks.
 */
using System;
using System.Collections;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ContestPanel : UIPanel
{
	/// <summary>
	/// Holds one server contest result and turns running roll sums into bar fractions. The
	/// constructor reads six entries from each roll array, so both arrays must hold at least six
	/// rolls.
	/// </summary>
	public class RollResults
	{
		public CrewContestResults data;

		/// <summary>
		/// The larger of the two six-roll sums, and never less than 1. It is the shared
		/// denominator, so the side with the higher total ends exactly at 1.0 and the other side
		/// ends proportionally lower.
		/// </summary>
		public int maxTotal;

		public RollResults(CrewContestResults data_)
		{
			this.data = data_;
			int playerTotal = 0;
			int opponentTotal = 0;
			for (int i = 0; i < 6; i++)
			{
				playerTotal += this.data.playerRolls[i];
				opponentTotal += this.data.opponentRolls[i];
			}
			this.maxTotal = Math.Max(playerTotal, opponentTotal);
			// If both sides roll all zeros, the maximum is 0, and 0f/0 would make both fractions
			// NaN; forcing 1 keeps them at 0.
			if (this.maxTotal == 0)
			{
				this.maxTotal = 1;
			}
		}

		/// <summary>
		/// Sums the first stage rolls of each side and returns [playerSum, opponentSum,
		/// playerSum/maxTotal, opponentSum/maxTotal]. Example: player rolls 5,4,6,3,7,5 (sum 30)
		/// and opponent rolls 3,3,4,2,5,3 (sum 20) give maxTotal 30. Stage 2 returns [9, 6, 0.3,
		/// 0.2], and stage 6 returns [30, 20, 1.0, 0.667]. Stage is a count of rows, not an index.
		/// </summary>
		public float[] getVerticalBarSizes(int stage)
		{
			int playerTotal = 0;
			int opponentTotal = 0;
			for (int i = 0; i < stage; i++)
			{
				playerTotal += this.data.playerRolls[i];
				opponentTotal += this.data.opponentRolls[i];
			}
			return new float[]
			{
				playerTotal,
				opponentTotal,
				(float)playerTotal / this.maxTotal,
				(float)opponentTotal / this.maxTotal
			};
		}
	}

	/// <summary>
	/// Music and one-shot clips, played through UISoundMgr at each step: entry reveal, roll lock,
	/// crit, totals, result, claim, setback and transition.
	/// </summary>
	public AudioClip contestMusic;

	public AudioClip victoryMusic;

	public AudioClip setbackMusic;

	public AudioClip victoryClip;

	public AudioClip setbackClip;

	public AudioClip claimClip;

	public AudioClip rollClip;

	public AudioClip critClip;

	public AudioClip tickerClip;

	public AudioClip resultsClip;

	public AudioClip transitionClip;

	public TopHudBar topHudBar;

	public GauntletContestantDisplay opponentDisplay;

	public GauntletContestantDisplay playerDisplay;

	public ContestResultsDisplay resultsDisplay;

	public GauntletLootBoxParticle lootBoxParticle;

	public Button btnEngage;

	public Button btnReward;

	public Button btnGauntlet;

	public Button btnBack;

	public Button btnDeselect;

	public Button btnResults;

	public Button btnResults2;

	public BuyButton btnRevive;

	public BuyButton btnHeal;

	/// <summary>
	/// startColor and startColor2 are applied to the header and content in OnEnter and tweened back
	/// in EngageResults; BeginContest tweens to the two battle colors.
	/// </summary>
	public Color startColor;

	public Color battleColor;

	public Color startColor2;

	public Color battleColor2;

	/// <summary>
	/// Roll text is tinted rollSpinColor while its randomizer is enabled, then rollLockColor once
	/// the server value is written.
	/// </summary>
	public Color rollSpinColor;

	public Color rollLockColor;

	/// <summary>
	/// These four arrays are indexed together. OnEnter walks the first six entries, and
	/// BeginContest walks playerRollsTxt.Length entries and reads the roll and crit flag at the
	/// same index from the contest result.
	/// </summary>
	public TextMeshProUGUI[] playerRollsTxt;

	public TextMeshProUGUI[] opponentRollsTxt;

	public GameObject[] playerCritObjs;

	public GameObject[] opponentCritObjs;

	public TextMeshProUGUI playerTotalText;

	public TextMeshProUGUI opponentTotalText;

	public TextMeshProUGUI scoreGainText;

	public TextMeshProUGUI scoreTotalText;

	public TextMeshProUGUI currentWinStreakText;

	public TextMeshProUGUI currentSaveStreakText;

	public TextMeshProUGUI winsLeftText;

	public TextMeshProUGUI winsLeftText2;

	public TextMeshProUGUI timeToReviveTxt;

	public TextMeshProUGUI lootBoxNameTxt;

	public TextMeshProUGUI fatigueText;

	/// <summary>
	/// OnEnter gives each slot a back-reference to this panel and its slot index. PopulateCrewList
	/// pairs slot i with selectedCrew[i], so selectedCrew needs at least as many entries as this
	/// array.
	/// </summary>
	public GauntletCrewPrefab[] crewList;

	public SkillDisplay primarySkill;

	public SkillDisplay secondarySkill;

	public CanvasGroup opponentCanvas;

	public CanvasGroup playerSelected;

	public CanvasGroup visualizationCanvas;

	public CanvasGroup skillCanvas;

	public CanvasGroup resultsCanvas;

	public GameObject crewDebuff;

	public GameObject playerUnselected;

	public GameObject skillOne;

	public GameObject skillTwo;

	public GameObject holoShiners;

	public GameObject winStreak;

	public GameObject pointGains;

	public GameObject playerWinnerEffect;

	public GameObject opponentWinnerEffect;

	public GameObject crewFatigue;

	public GameObject crewDisable;

	public GameObject timerObject;

	/// <summary>
	/// Both movers slide horizontally from the resting positions captured in Start. The crew list
	/// uses offsets of ±735 and the deselect button uses ±250, depending on whether a crew is
	/// selected.
	/// </summary>
	public RectTransform crewMover;

	public RectTransform deselectMover;

	public Animation contentAnim;

	public Image contentImg;

	public Image headerImg;

	public WebSprite debuffAvatar;

	public AnimatedSlider playerSlider;

	public AnimatedSlider opponentSlider;

	public ParticleSystem rollParticle;

	public ParticleSystem skillParticle;

	public ParticleSystem rewardClaimParticle;

	public ParticleSystem reviveParticle;

	public ItemDisplay streakRewardPreview;

	public ItemDisplay streakRewardPreview2;

	public ItemDisplay rewardPreview;

	/// <summary>
	/// Set when the player card is filled; OnExit checks it before its timer stop call and clears
	/// it.
	/// </summary>
	private bool timerRunning;

	/// <summary>
	/// Written only by UpdateTotal and true only when the player's total is strictly greater.
	/// EngageResults, ContinueFromPointGains and ShowDebuff all branch on it, so it must be set
	/// before the Results button is pressed.
	/// </summary>
	private bool playerWon;

	private Vector2 cMoverStartPos;

	private Vector2 dMoverStartPos;

	/// <summary>
	/// Built in ContestResultsReceived immediately before BeginContest starts, and read throughout
	/// that coroutine.
	/// </summary>
	private ContestPanel.RollResults contestResult;

	public override UIMgr.LayerNames Layer
	{
		get
		{
			return UIMgr.LayerNames.Fullscreen;
		}
	}

	/// <summary>
	/// Captures the movers' resting positions so every later tween is an offset from the same base,
	/// no matter where a previous visit left the movers.
	/// </summary>
	private void Start()
	{
		this.cMoverStartPos = this.crewMover.anchoredPosition;
		this.dMoverStartPos = this.deselectMover.anchoredPosition;
	}

	/// <summary>
	/// Wires every button and resets all visuals to the pre-contest state. OnExit removes the same
	/// listeners, so each re-entry starts with one handler per button instead of stacking
	/// duplicates.
	/// </summary>
	protected override void OnEnter()
	{
		base.OnEnter();
		this.btnEngage.onClick.AddListener(delegate()
		{
			this.EngageContest();
		});
		this.btnReward.onClick.AddListener(delegate()
		{
			this.ClaimReward();
		});
		this.btnGauntlet.onClick.AddListener(delegate()
		{
			this.ToLeaderboard();
		});
		this.btnBack.onClick.AddListener(delegate()
		{
			this.BackToOpponents();
		});
		this.btnDeselect.onClick.AddListener(delegate()
		{
			this.DeselectPlayerDisplay();
		});
		this.btnResults.onClick.AddListener(delegate()
		{
			this.EngageResults();
		});
		this.btnResults2.onClick.AddListener(delegate()
		{
			this.ContinueFromPointGains();
		});
		this.btnRevive.button.onClick.AddListener(delegate()
		{
			this.ReviveAfterLoss();
		});
		this.btnHeal.button.onClick.AddListener(delegate()
		{
			this.Heal();
		});
		this.streakRewardPreview.btn.onClick.AddListener(delegate()
		{
			this.ShowRewardPreview();
		});
		this.streakRewardPreview2.btn.onClick.AddListener(delegate()
		{
			this.ShowRewardPreview();
		});
		this.rewardPreview.btn.onClick.AddListener(delegate()
		{
			this.ShowRewardPreview();
		});
		// The heal button shows the gauntlet's reviveCost, which is the same cost Heal passes to
		// the purchase popup.
		this.btnHeal.Set(LanguageManager.Get("GauntletHeal"), Account.Instance.character.ActiveGauntlet().reviveCost);
		for (int i = 0; i < this.crewList.Length; i++)
		{
			this.crewList[i].parent = this;
			this.crewList[i].index = i;
		}
		// Poses the content at the first frame of its BeginContest clip so the pre-contest layout
		// matches the clip's start.
		this.ResetAnimation();
		this.contentImg.color = this.startColor2;
		this.headerImg.color = this.startColor;
		this.visualizationCanvas.alpha = 0f;
		this.resultsCanvas.alpha = 0f;
		this.opponentCanvas.alpha = 1f;
		this.playerSelected.alpha = 0f;
		this.timerRunning = false;
		this.crewDebuff.SetActive(false);
		this.playerSelected.gameObject.SetActive(false);
		this.playerUnselected.SetActive(true);
		this.skillOne.SetActive(false);
		this.skillTwo.SetActive(false);
		this.holoShiners.SetActive(false);
		this.playerSlider.value = 0f;
		this.opponentSlider.value = 0f;
		this.winStreak.SetActive(false);
		this.btnGauntlet.gameObject.SetActive(false);
		this.opponentWinnerEffect.SetActive(false);
		this.playerWinnerEffect.SetActive(false);
		this.btnBack.gameObject.SetActive(true);
		this.btnEngage.gameObject.SetActive(false);
		this.btnEngage.interactable = false;
		this.btnDeselect.gameObject.SetActive(true);
		this.btnDeselect.interactable = true;
		this.btnResults.gameObject.SetActive(false);
		this.pointGains.SetActive(false);
		this.headerImg.GetComponent<CanvasGroup>().alpha = 1f;
		this.topHudBar.Open(true);
		this.crewMover.anchoredPosition = this.cMoverStartPos;
		// Snaps the crew list to rest, then tweens it 735 to the right; DeselectPlayerDisplay uses
		// the same target for the no-crew-selected layout.
		this.crewMover.DOAnchorPos(this.cMoverStartPos + new Vector2(735f, 0f), 0.5f, false);
		this.deselectMover.anchoredPosition = this.dMoverStartPos;
		// Must run before PopulateCrewList, because the crew list compares each crew skill against
		// primarySkill.skill and secondarySkill.skill.
		this.populateContestSkills();
		this.PopulateOpponentDisplay();
		this.PopulateCrewList();
		for (int j = 0; j < 6; j++)
		{
			this.playerRollsTxt[j].gameObject.SetActive(false);
			this.opponentRollsTxt[j].gameObject.SetActive(false);
			this.playerTotalText.gameObject.SetActive(false);
			this.opponentTotalText.gameObject.SetActive(false);
			this.playerCritObjs[j].SetActive(false);
			this.opponentCritObjs[j].SetActive(false);
		}
		// Both coroutines run on this panel alongside each other; the timer keeps ticking after
		// the skill reveal finishes.
		base.StartCoroutine(this.RevealSkills());
		base.StartCoroutine(this.UpdateRefreshTimer());
	}

	/// <summary>
	/// Refreshes every crew slot from the gauntlet's selected crew and returns with no change when
	/// there is none. Each of the three skills on a slot is highlighted orange when it matches
	/// either contest skill, otherwise it is grayed. A debuffed crew's matching skills get red
	/// proficiency numbers while the icon stays orange.
	/// </summary>
	private void PopulateCrewList()
	{
		ContestCrew[] selectedCrew = Account.Instance.character.ActiveGauntlet().contestData.selectedCrew;
		if (selectedCrew == null)
		{
			return;
		}
		for (int i = 0; i < this.crewList.Length; i++)
		{
			this.crewList[i].SetData(selectedCrew[i]);
			// Starts the slot's own countdown coroutine on that slot; OnExit calls StopCoroutine
			// on each slot.
			this.crewList[i].StartCoroutine(this.crewList[i].UpdateRefreshTimer());
			// Integer division: a debuff of 9 shows "2", and a debuff of 3 shows "0".
			this.crewList[i].fatigueTxt.text = (selectedCrew[i].debuff / 4).ToString();
			if (this.crewList[i].skillOne.skill == this.primarySkill.skill || this.crewList[i].skillOne.skill == this.secondarySkill.skill)
			{
				this.crewList[i].skillOne.minProfTxt.color = UIConfig.UIColor.HighlightOrange;
				this.crewList[i].skillOne.maxProfTxt.color = UIConfig.UIColor.HighlightOrange;
				this.crewList[i].skillOne.skillImg.color = UIConfig.UIColor.HighlightOrange;
				// Runs after the orange colors are set so red overrides them, but only on the min
				// and max text, not on the image.
				if (selectedCrew[i].debuff > 0)
				{
					this.crewList[i].skillOne.minProfTxt.color = UIConfig.UIColor.RedIncomplete;
					this.crewList[i].skillOne.maxProfTxt.color = UIConfig.UIColor.RedIncomplete;
				}
			}
			else
			{
				this.crewList[i].skillOne.minProfTxt.color = UIConfig.UIColor.Gray;
				this.crewList[i].skillOne.maxProfTxt.color = UIConfig.UIColor.Gray;
				this.crewList[i].skillOne.skillImg.color = UIConfig.UIColor.Gray;
			}
			if (this.crewList[i].skillTwo.skill == this.primarySkill.skill || this.crewList[i].skillTwo.skill == this.secondarySkill.skill)
			{
				this.crewList[i].skillTwo.minProfTxt.color = UIConfig.UIColor.HighlightOrange;
				this.crewList[i].skillTwo.maxProfTxt.color = UIConfig.UIColor.HighlightOrange;
				this.crewList[i].skillTwo.skillImg.color = UIConfig.UIColor.HighlightOrange;
				if (selectedCrew[i].debuff > 0)
				{
					this.crewList[i].skillTwo.minProfTxt.color = UIConfig.UIColor.RedIncomplete;
					this.crewList[i].skillTwo.maxProfTxt.color = UIConfig.UIColor.RedIncomplete;
				}
			}
			else
			{
				this.crewList[i].skillTwo.minProfTxt.color = UIConfig.UIColor.Gray;
				this.crewList[i].skillTwo.maxProfTxt.color = UIConfig.UIColor.Gray;
				this.crewList[i].skillTwo.skillImg.color = UIConfig.UIColor.Gray;
			}
			if (this.crewList[i].skillThree.skill == this.primarySkill.skill || this.crewList[i].skillThree.skill == this.secondarySkill.skill)
			{
				this.crewList[i].skillThree.minProfTxt.color = UIConfig.UIColor.HighlightOrange;
				this.crewList[i].skillThree.maxProfTxt.color = UIConfig.UIColor.HighlightOrange;
				this.crewList[i].skillThree.skillImg.color = UIConfig.UIColor.HighlightOrange;
				if (selectedCrew[i].debuff > 0)
				{
					this.crewList[i].skillThree.minProfTxt.color = UIConfig.UIColor.RedIncomplete;
					this.crewList[i].skillThree.maxProfTxt.color = UIConfig.UIColor.RedIncomplete;
				}
			}
			else
			{
				this.crewList[i].skillThree.minProfTxt.color = UIConfig.UIColor.Gray;
				this.crewList[i].skillThree.maxProfTxt.color = UIConfig.UIColor.Gray;
				this.crewList[i].skillThree.skillImg.color = UIConfig.UIColor.Gray;
			}
		}
	}

	/// <summary>
	/// Fills the opponent card from the chosen opponent and returns early when none is chosen. Only
	/// the first two skill entries returned are shown.
	/// </summary>
	private void PopulateOpponentDisplay()
	{
		GauntletOpponent chosenOpponent = Account.Instance.character.ActiveGauntlet().GetChosenOpponent();
		if (chosenOpponent == null)
		{
			return;
		}
		ContestCrew contestCrew = chosenOpponent.contestData.GetContestCrew();
		ContestData contestData = Account.Instance.character.ActiveGauntlet().contestData;
		// The skill ranges come from the player's gauntlet contest data, the same object that
		// supplies the contest's primary and secondary skills, and are applied to the opponent's
		// crew.
		ContestCrewSkill[] contestSkillsForCrew = contestData.GetContestSkillsForCrew(contestCrew, true);
		GauntletContestantDisplay gauntletContestantDisplay = this.opponentDisplay;
		gauntletContestantDisplay.critChanceTxt.text = contestCrew.critChance.ToString() + "%";
		gauntletContestantDisplay.crewAvatar.ImageRef = contestCrew.GetAvatar().fullBody;
		gauntletContestantDisplay.nameTxt.text = contestCrew.GetAvatar().name.ToString();
		gauntletContestantDisplay.skillOne.MinProficiency = contestSkillsForCrew[0].min;
		gauntletContestantDisplay.skillOne.MaxProficiency = contestSkillsForCrew[0].max;
		gauntletContestantDisplay.skillTwo.MinProficiency = contestSkillsForCrew[1].min;
		gauntletContestantDisplay.skillTwo.MaxProficiency = contestSkillsForCrew[1].max;
		// A maximum proficiency of 0 grays that skill's numbers and border; any other value
		// highlights them orange.
		if (gauntletContestantDisplay.skillOne.MaxProficiency == 0)
		{
			gauntletContestantDisplay.skillOne.minProfTxt.color = UIConfig.UIColor.Gray;
			gauntletContestantDisplay.skillOne.maxProfTxt.color = UIConfig.UIColor.Gray;
			gauntletContestantDisplay.skillOneBorderImg.color = UIConfig.UIColor.Gray;
		}
		else
		{
			gauntletContestantDisplay.skillOne.minProfTxt.color = UIConfig.UIColor.HighlightOrange;
			gauntletContestantDisplay.skillOne.maxProfTxt.color = UIConfig.UIColor.HighlightOrange;
			gauntletContestantDisplay.skillOneBorderImg.color = UIConfig.UIColor.HighlightOrange;
		}
		if (gauntletContestantDisplay.skillTwo.MaxProficiency == 0)
		{
			gauntletContestantDisplay.skillTwo.minProfTxt.color = UIConfig.UIColor.Gray;
			gauntletContestantDisplay.skillTwo.maxProfTxt.color = UIConfig.UIColor.Gray;
			gauntletContestantDisplay.skillTwoBorderImg.color = UIConfig.UIColor.Gray;
		}
		else
		{
			gauntletContestantDisplay.skillTwo.minProfTxt.color = UIConfig.UIColor.HighlightOrange;
			gauntletContestantDisplay.skillTwo.maxProfTxt.color = UIConfig.UIColor.HighlightOrange;
			gauntletContestantDisplay.skillTwoBorderImg.color = UIConfig.UIColor.HighlightOrange;
		}
	}

	/// <summary>
	/// Returns to crew picking: it shows the unselected placeholder, slides the crew list back to
	/// +735, moves the deselect control 250 left of rest, and redraws the crew list so any debuff
	/// changes show.
	/// </summary>
	public void DeselectPlayerDisplay()
	{
		base.StopCoroutine(this.UpdateRefreshTimer());
		this.playerUnselected.SetActive(true);
		this.playerSelected.gameObject.SetActive(false);
		this.crewMover.DOAnchorPos(this.cMoverStartPos + new Vector2(735f, 0f), 0.5f, false);
		this.deselectMover.DOAnchorPos(this.dMoverStartPos - new Vector2(250f, 0f), 0.5f, false);
		this.PopulateCrewList();
	}

	/// <summary>
	/// Fills the player card for the crew chosen in contest data and switches to the selected
	/// layout. The crew list goes 735 left of rest, the deselect control goes 250 right, and Engage
	/// is shown. It also marks the timer as running.
	/// </summary>
	public void PopulatePlayerDisplay()
	{
		ContestCrew chosenCrew = Account.Instance.character.ActiveGauntlet().contestData.GetChosenCrew();
		ContestData contestData = Account.Instance.character.ActiveGauntlet().contestData;
		ContestCrewSkill[] contestSkillsForCrew = contestData.GetContestSkillsForCrew(chosenCrew, true);
		GauntletContestantDisplay gauntletContestantDisplay = this.playerDisplay;
		this.playerSelected.gameObject.SetActive(true);
		this.playerSelected.alpha = 1f;
		this.playerUnselected.SetActive(false);
		this.timerRunning = true;
		this.btnEngage.gameObject.SetActive(true);
		this.btnEngage.interactable = true;
		this.crewMover.DOAnchorPos(this.cMoverStartPos - new Vector2(735f, 0f), 0.5f, false);
		this.deselectMover.DOAnchorPos(this.dMoverStartPos + new Vector2(250f, 0f), 0.5f, false);
		gauntletContestantDisplay.critChanceTxt.text = chosenCrew.critChance.ToString() + "%";
		gauntletContestantDisplay.crewAvatar.ImageRef = chosenCrew.GetAvatar().fullBody;
		// The debuff overlay reuses the chosen crew's full-body image, which ShowDebuff later
		// tints.
		this.debuffAvatar.ImageRef = chosenCrew.GetAvatar().fullBody;
		gauntletContestantDisplay.nameTxt.text = chosenCrew.GetAvatar().name.ToString();
		gauntletContestantDisplay.skillOne.MinProficiency = contestSkillsForCrew[0].min;
		gauntletContestantDisplay.skillOne.MaxProficiency = contestSkillsForCrew[0].max;
		gauntletContestantDisplay.skillTwo.MinProficiency = contestSkillsForCrew[1].min;
		gauntletContestantDisplay.skillTwo.MaxProficiency = contestSkillsForCrew[1].max;
		if (gauntletContestantDisplay.skillOne.MaxProficiency == 0)
		{
			gauntletContestantDisplay.skillOne.minProfTxt.color = UIConfig.UIColor.Gray;
			gauntletContestantDisplay.skillOne.maxProfTxt.color = UIConfig.UIColor.Gray;
			gauntletContestantDisplay.skillOneBorderImg.color = UIConfig.UIColor.Gray;
		}
		else
		{
			gauntletContestantDisplay.skillOne.minProfTxt.color = UIConfig.UIColor.HighlightOrange;
			gauntletContestantDisplay.skillOne.maxProfTxt.color = UIConfig.UIColor.HighlightOrange;
			gauntletContestantDisplay.skillOneBorderImg.color = UIConfig.UIColor.HighlightOrange;
		}
		if (gauntletContestantDisplay.skillTwo.MaxProficiency == 0)
		{
			gauntletContestantDisplay.skillTwo.minProfTxt.color = UIConfig.UIColor.Gray;
			gauntletContestantDisplay.skillTwo.maxProfTxt.color = UIConfig.UIColor.Gray;
			gauntletContestantDisplay.skillTwoBorderImg.color = UIConfig.UIColor.Gray;
		}
		else
		{
			gauntletContestantDisplay.skillTwo.minProfTxt.color = UIConfig.UIColor.HighlightOrange;
			gauntletContestantDisplay.skillTwo.maxProfTxt.color = UIConfig.UIColor.HighlightOrange;
			gauntletContestantDisplay.skillTwoBorderImg.color = UIConfig.UIColor.HighlightOrange;
		}
		// Checked after the gray and orange pass, so a debuffed crew's skill numbers always end up
		// red. The heal button and countdown appear only while the debuff is above zero.
		if (chosenCrew.debuff > 0)
		{
			gauntletContestantDisplay.skillOne.minProfTxt.color = UIConfig.UIColor.RedIncomplete;
			gauntletContestantDisplay.skillOne.maxProfTxt.color = UIConfig.UIColor.RedIncomplete;
			gauntletContestantDisplay.skillTwo.minProfTxt.color = UIConfig.UIColor.RedIncomplete;
			gauntletContestantDisplay.skillTwo.maxProfTxt.color = UIConfig.UIColor.RedIncomplete;
			this.btnHeal.gameObject.SetActive(true);
			this.timerObject.SetActive(true);
		}
		else
		{
			this.btnHeal.gameObject.SetActive(false);
			this.timerObject.SetActive(false);
		}
	}

	private void populateContestSkills()
	{
		this.primarySkill.Set(Account.Instance.character.ActiveGauntlet().contestData.primarySkill);
		this.secondarySkill.Set(Account.Instance.character.ActiveGauntlet().contestData.secondarySkill);
	}

	/// <summary>
	/// Success callback for the contest request. It reads the "contest" section into a fresh result
	/// and attaches loot only when the reply carries rewards. It then stores the result on the
	/// gauntlet, where EngageResults, ContinueFromPointGains and ClaimReward read it. The
	/// RollResults is built before BeginContest starts because that coroutine reads contestResult
	/// from its first roll row.
	/// </summary>
	private void ContestResultsReceived(NetMsg.Response response)
	{
		CrewContestResults crewContestResults = new CrewContestResults();
		response.DeserializeInto("contest", crewContestResults);
		Rewards.EphemeralResponse ephemeralResponse = new Rewards.EphemeralResponse();
		response.DeserializeInto(ephemeralResponse);
		if (ephemeralResponse.HasRewards())
		{
			crewContestResults.lootRewards = ephemeralResponse.rewards.loot;
		}
		Account.Instance.character.ActiveGauntlet().lastContestResult = crewContestResults;
		this.contestResult = new ContestPanel.RollResults(crewContestResults);
		UIMgr.Instance.IsUILocked = false;
		// Back is hidden once results arrive, so only the result flow leads off the panel from
		// here.
		this.btnBack.gameObject.SetActive(false);
		base.StartCoroutine(this.BeginContest());
	}

	/// <summary>
	/// Locks the UI and hides the pre-contest controls before anything else. When the gauntlet's
	/// end timer is complete, it goes to the leaderboard without sending a request.
	/// </summary>
	public void EngageContest()
	{
		UIMgr.Instance.IsUILocked = true;
		this.btnHeal.gameObject.SetActive(false);
		this.topHudBar.Close();
		this.btnEngage.interactable = false;
		this.btnEngage.gameObject.SetActive(false);
		this.btnDeselect.interactable = false;
		this.btnDeselect.gameObject.SetActive(false);
		base.StopCoroutine(this.UpdateRefreshTimer());
		Gauntlet gauntlet = Account.Instance.character.ActiveGauntlet();
		if (gauntlet.secondsToEnd.IsComplete)
		{
			this.ToLeaderboard();
			return;
		}
		GauntletOpponent chosenOpponent = gauntlet.GetChosenOpponent();
		if (chosenOpponent == null)
		{
			Debug.LogError("broken opponent");
			return;
		}
		ContestCrew contestCrew = chosenOpponent.contestData.GetContestCrew();
		// Saves the streak before the server can change it; the loss path later draws the streak
		// reward and the save-streak text from this static value.
		Gauntlet.preloss_consecutiveWins = gauntlet.consecutiveWins;
		GauntletMessages.ExecuteCrewContest(gauntlet.gauntletId, gauntlet.contestData.GetChosenCrew().crewId, chosenOpponent.playerId, contestCrew.crewId, false, new NetMsg.CallbackDelegate(this.ContestResultsReceived), new NetMsg.CallbackDelegate(ErrorPanel.DoStandardErrorUnlockUI));
	}

	/// <summary>
	/// Play, Sample and Stop evaluate the clip at time zero and halt, leaving the content posed on
	/// that frame without animating.
	/// </summary>
	private void ResetAnimation()
	{
		this.contentAnim.Play("BeginContest");
		this.contentAnim.Sample();
		this.contentAnim.Stop();
	}

	/// <summary>
	/// Re-enters this panel through the UI manager, which runs OnExit and OnEnter again.
	/// </summary>
	public void ResetPanel()
	{
		UIMgr.Instance.GotoPanel(typeof(ContestPanel));
	}

	public void BackToOpponents()
	{
		UIMgr.Instance.GotoPanel(typeof(GauntletOpponentsPanel));
	}

	public void ToLeaderboard()
	{
		UIMgr.Instance.GotoPanel(typeof(GauntletPanel));
	}

	/// <summary>
	/// Row is zero-based, so row+1 rows are summed. With the example in RollResults, row 1 sets the
	/// player slider to 0.3 and the opponent slider to 0.2.
	/// </summary>
	public void UpdateSlider(int row, ContestPanel.RollResults roll)
	{
		float[] verticalBarSizes = roll.getVerticalBarSizes(row + 1);
		this.opponentSlider.value = verticalBarSizes[3];
		this.playerSlider.value = verticalBarSizes[2];
	}

	/// <summary>
	/// Writes the raw sums as text and decides the winner. A strict comparison means a tie (for
	/// example 25 to 25) sets playerWon false and follows the loss path.
	/// </summary>
	public void UpdateTotal(int row, ContestPanel.RollResults roll)
	{
		float[] verticalBarSizes = roll.getVerticalBarSizes(row + 1);
		this.playerTotalText.text = verticalBarSizes[0].ToString();
		this.opponentTotalText.text = verticalBarSizes[1].ToString();
		if (verticalBarSizes[0] > verticalBarSizes[1])
		{
			this.playerWon = true;
		}
		else
		{
			this.playerWon = false;
		}
	}

	/// <summary>
	/// Staggers the skill reveal: after 0.2 s skill one appears with a sound and particle, after
	/// another 0.2 s skill two, then after 0.5 s the transition clip plays and the contest music
	/// starts looping.
	/// </summary>
	private IEnumerator RevealSkills()
	{
		yield return new WaitForSeconds(0.2f);
		UISoundMgr.PlayClip(this.claimClip);
		this.skillOne.SetActive(true);
		UnityEngine.Object.Instantiate(this.skillParticle, this.skillOne.transform.position, Quaternion.identity);
		yield return new WaitForSeconds(0.2f);
		UISoundMgr.PlayClip(this.claimClip);
		this.skillTwo.SetActive(true);
		UnityEngine.Object.Instantiate(this.skillParticle, this.skillTwo.transform.position, Quaternion.identity);
		yield return new WaitForSeconds(0.5f);
		UISoundMgr.PlayClip(this.transitionClip);
		UISoundMgr.PlayMusic(this.contestMusic, true, true);
		yield break;
	}

	/// <summary>
	/// Plays the contest reveal. Colors tween to battle and every row spins for 1.5 s. Each row
	/// then locks to its server roll at 0.5 s intervals, with crit effects and a cumulative slider
	/// update. Totals appear next, and after 1.5 s the winner effect plays and the Results button
	/// is shown.
	/// </summary>
	private IEnumerator BeginContest()
	{
		// Speed is reset to 1 before playing, so the clip runs forward from its start.
		this.contentAnim["BeginContest"].speed = 1f;
		this.contentAnim.Play("BeginContest");
		this.resultsCanvas.DOFade(1f, 0.5f);
		this.contentImg.DOColor(this.battleColor2, 1f);
		this.headerImg.DOColor(this.battleColor, 1f);
		this.holoShiners.SetActive(true);
		UISoundMgr.PlayClipPitchedLooped(this.tickerClip, 0.5f, 1.2f, 5f);
		yield return new WaitForSeconds(0.5f);
		for (int i = 0; i < this.playerRollsTxt.Length; i++)
		{
			this.playerRollsTxt[i].gameObject.SetActive(true);
			this.opponentRollsTxt[i].gameObject.SetActive(true);
			this.opponentRollsTxt[i].color = this.rollSpinColor;
			this.playerRollsTxt[i].color = this.rollSpinColor;
			this.playerRollsTxt[i].GetComponent<ContestRollRandomizer>().enabled = true;
			this.opponentRollsTxt[i].GetComponent<ContestRollRandomizer>().enabled = true;
		}
		yield return new WaitForSeconds(1.5f);
		for (int j = 0; j < this.playerRollsTxt.Length; j++)
		{
			UnityEngine.Object.Instantiate(this.rollParticle, this.playerRollsTxt[j].transform.position, Quaternion.identity);
			UnityEngine.Object.Instantiate(this.rollParticle, this.opponentRollsTxt[j].transform.position, Quaternion.identity);
			// The randomizers are disabled before the server values are written to the text.
			this.playerRollsTxt[j].GetComponent<ContestRollRandomizer>().enabled = false;
			this.opponentRollsTxt[j].GetComponent<ContestRollRandomizer>().enabled = false;
			this.opponentRollsTxt[j].color = this.rollLockColor;
			this.playerRollsTxt[j].color = this.rollLockColor;
			this.playerRollsTxt[j].text = this.contestResult.data.playerRolls[j].ToString();
			this.opponentRollsTxt[j].text = this.contestResult.data.opponentRolls[j].ToString();
			if (this.contestResult.data.opponentCritRolls[j])
			{
				this.opponentCritObjs[j].SetActive(true);
				// A crit punches the opponent avatar 100 to the left and the player avatar 100 to
				// the right, and restarts that side's crit animation from the beginning.
				this.opponentDisplay.crewAvatar.GetComponent<RectTransform>().DOPunchAnchorPos(new Vector2(-100f, 0f), 0.25f, 0, 0f, false);
				this.opponentDisplay.critAnim.Rewind();
				this.opponentDisplay.critAnim.Play();
			}
			if (this.contestResult.data.playerCritRolls[j])
			{
				this.playerCritObjs[j].SetActive(true);
				this.playerDisplay.crewAvatar.GetComponent<RectTransform>().DOPunchAnchorPos(new Vector2(100f, 0f), 0.25f, 0, 0f, false);
				this.playerDisplay.critAnim.Rewind();
				this.playerDisplay.critAnim.Play();
			}
			// The sliders grow with each locked row because every call sums all rows up to this
			// one.
			this.UpdateSlider(j, this.contestResult);
			if (this.contestResult.data.opponentCritRolls[j] || this.contestResult.data.playerCritRolls[j])
			{
				UISoundMgr.PlayClip(this.critClip);
			}
			else
			{
				UISoundMgr.PlayClip(this.rollClip);
			}
			yield return new WaitForSeconds(0.5f);
		}
		// Passes the last index so all rows are summed; this is the only place playerWon is set.
		this.UpdateTotal(this.playerRollsTxt.Length - 1, this.contestResult);
		this.playerTotalText.gameObject.SetActive(true);
		this.opponentTotalText.gameObject.SetActive(true);
		UISoundMgr.PlayClip(this.resultsClip);
		UnityEngine.Object.Instantiate(this.skillParticle, this.playerTotalText.transform.position, Quaternion.identity);
		UnityEngine.Object.Instantiate(this.skillParticle, this.opponentTotalText.transform.position, Quaternion.identity);
		yield return new WaitForSeconds(1.5f);
		// The losing side's card fades to 0.3 alpha; with a tie the opponent is shown as the
		// winner.
		if (this.playerWon)
		{
			this.playerWinnerEffect.SetActive(true);
			this.opponentCanvas.DOFade(0.3f, 0.3f);
		}
		else
		{
			this.opponentWinnerEffect.SetActive(true);
			this.playerSelected.DOFade(0.3f, 0.3f);
		}
		this.btnResults.gameObject.SetActive(true);
		yield break;
	}

	/// <summary>
	/// Clears the battle visuals and restores the start colors. On a win it fills the point-gain
	/// screen from the stored result and the gauntlet score, and btnResults2 later calls
	/// ContinueFromPointGains. On a loss it calls that method directly, skipping the point-gain
	/// screen.
	/// </summary>
	public void EngageResults()
	{
		Gauntlet gauntlet = Account.Instance.character.ActiveGauntlet();
		Character character = Account.Instance.character;
		this.holoShiners.SetActive(false);
		this.skillCanvas.DOFade(0f, 0.3f);
		this.btnResults.gameObject.SetActive(false);
		this.resultsCanvas.DOFade(0f, 0.3f);
		this.contentImg.DOColor(this.startColor2, 1f);
		this.headerImg.DOColor(this.startColor, 1f);
		this.opponentCanvas.DOFade(0f, 0.2f);
		this.playerSelected.DOFade(0f, 0.2f);
		for (int i = 0; i < this.playerCritObjs.Length; i++)
		{
			this.playerCritObjs[i].SetActive(false);
			this.opponentCritObjs[i].SetActive(false);
		}
		if (this.playerWon)
		{
			UISoundMgr.PlayMusic(this.victoryMusic, true, true);
			this.scoreGainText.text = "+" + gauntlet.lastContestResult.value.ToString();
			this.scoreGainText.color = UIConfig.UIColor.HighlightOrange;
			this.resultsDisplay.opponentGainTxt.text = gauntlet.lastContestResult.opponentValue.ToString();
			this.resultsDisplay.opponentTotalTxt.text = gauntlet.lastContestResult.opponentScore.ToString();
			this.pointGains.SetActive(true);
			this.scoreTotalText.text = gauntlet.score.ToString();
			// The portraits are set only when an icon is available; the level and name text are
			// filled either way.
			if (character.crewAvatar != null)
			{
				this.resultsDisplay.playerAvatar.portrait.ImageRef = character.crewAvatar.icon;
			}
			this.resultsDisplay.playerAvatar.levelTxt.text = character.level.ToString();
			this.resultsDisplay.playerAvatar.crewName.text = character.display_name.ToString();
			if (gauntlet.GetChosenOpponent() != null && gauntlet.GetChosenOpponent().icon != null)
			{
				this.resultsDisplay.opponentAvatar.portrait.ImageRef = gauntlet.GetChosenOpponent().icon;
			}
			this.resultsDisplay.opponentAvatar.levelTxt.text = gauntlet.GetChosenOpponent().level.ToString();
			this.resultsDisplay.opponentAvatar.crewName.text = gauntlet.GetChosenOpponent().name;
			this.rewardPreview.SetRarity(1, 1);
			// The loot box image and name are both looked up from the result's lootBoxRarity,
			// which also sets the particle in ContinueFromPointGains.
			this.rewardPreview.imgReward.ImageRef = Gauntlet.LootBox(gauntlet.lastContestResult.lootBoxRarity);
			this.lootBoxNameTxt.text = Gauntlet.LootBoxName(gauntlet.lastContestResult.lootBoxRarity);
		}
		else
		{
			this.ContinueFromPointGains();
		}
	}

	/// <summary>
	/// Shows the outcome after the point gains. A win shows the win streak and draws the streak
	/// reward with 0 as the last argument. A loss plays the setback clip, starts ShowDebuff, and
	/// draws the second preview using the streak saved before the contest.
	/// </summary>
	public void ContinueFromPointGains()
	{
		Gauntlet gauntlet = Account.Instance.character.ActiveGauntlet();
		this.pointGains.SetActive(false);
		if (this.playerWon)
		{
			UISoundMgr.PlayClip(this.victoryClip);
			this.lootBoxParticle.SetRarity(gauntlet.lastContestResult.lootBoxRarity);
			this.winStreak.SetActive(true);
			this.currentWinStreakText.text = gauntlet.consecutiveWins.ToString();
			gauntlet.contestData.DrawStreakReward(this.streakRewardPreview, this.winsLeftText, 0);
		}
		else
		{
			UISoundMgr.PlayClip(this.setbackClip);
			base.StartCoroutine(this.ShowDebuff());
			gauntlet.contestData.DrawStreakReward(this.streakRewardPreview2, this.winsLeftText2, Gauntlet.preloss_consecutiveWins);
		}
	}

	/// <summary>
	/// Opens the reward popup and then runs ShowDebuff. When the stored result has loot, only its
	/// first reward is shown, and the list must then hold at least one entry. Rarity above 2 marks
	/// the popup boosted: rarity 3 is boosted, rarity 2 is not.
	/// </summary>
	public void ClaimReward()
	{
		CrewContestResults lastContestResult = Account.Instance.character.ActiveGauntlet().lastContestResult;
		if (lastContestResult != null && lastContestResult.lootRewards != null)
		{
			Reward reward = lastContestResult.lootRewards[0];
			SpecialRewardPopup specialRewardPopup = SpecialRewardPopup.Get();
			Vector3 position = new Vector3(0f, 0f, 0f);
			Vector3 rotation = new Vector3(0f, 0f, 0f);
			float scale = 2f;
			bool isBoosted;
			if (reward.rarity > 2)
			{
				isBoosted = true;
			}
			else
			{
				isBoosted = false;
			}
			specialRewardPopup.ShowReward(reward, position, rotation, scale, null, isBoosted);
			UISoundMgr.PlayClip(this.claimClip);
			this.winStreak.SetActive(false);
			base.StartCoroutine(this.ShowDebuff());
		}
		else
		{
			// With no loot on the result, a fixed rarity-3 item is shown unboosted and a claim
			// particle spawns at the reward button.
			Reward reward2 = new Reward();
			reward2.type = Reward.Type.item;
			reward2.rarity = 3;
			reward2.name = "A Thing You Need";
			reward2.icon = new ImageRef("items/components/gold_pressed_latinum_compon.png");
			SpecialRewardPopup specialRewardPopup2 = SpecialRewardPopup.Get();
			Vector3 position2 = new Vector3(0f, 0f, 0f);
			Vector3 rotation2 = new Vector3(0f, 0f, 0f);
			float scale2 = 2f;
			specialRewardPopup2.ShowReward(reward2, position2, rotation2, scale2, null, false);
			UISoundMgr.PlayClip(this.claimClip);
			UnityEngine.Object.Instantiate(this.rewardClaimParticle, this.btnReward.transform.position, Quaternion.identity);
			this.winStreak.SetActive(false);
			base.StartCoroutine(this.ShowDebuff());
		}
	}

	/// <summary>
	/// Shows the crew's state after the contest. On a win it waits an extra 2 s, then shows fatigue
	/// as debuff/4 with a punch. On a loss it offers the post-loss revive, reopens the HUD, tints
	/// the avatar dark red and shows the streak saved before the contest. Either way it ends by
	/// showing the gauntlet button.
	/// </summary>
	private IEnumerator ShowDebuff()
	{
		Gauntlet g = Account.Instance.character.ActiveGauntlet();
		// Every debuff element is reset first because this can run more than once, from
		// ClaimReward or from ContinueFromPointGains.
		this.crewDisable.SetActive(false);
		this.crewFatigue.SetActive(false);
		this.btnRevive.gameObject.SetActive(false);
		this.debuffAvatar.GetComponent<Image>().color = UIConfig.UIColor.White;
		this.headerImg.GetComponent<CanvasGroup>().DOFade(0f, 0.5f);
		if (this.playerWon)
		{
			yield return new WaitForSeconds(2f);
		}
		this.crewDebuff.SetActive(true);
		yield return new WaitForSeconds(0.5f);
		if (this.playerWon)
		{
			this.crewFatigue.SetActive(true);
			this.fatigueText.text = (g.contestData.GetChosenCrew().debuff / 4).ToString();
			this.fatigueText.GetComponent<RectTransform>().transform.DOPunchScale(new Vector3(1.3f, 1.3f, 1.2f), 0.5f, 0, 0f);
		}
		else
		{
			this.btnRevive.Set(LanguageManager.Get("GauntletEnhancedRevive"), g.GetPostLossReviveCost());
			this.topHudBar.Open(true);
			this.debuffAvatar.GetComponent<Image>().DOColor(UIConfig.UIColor.DarkRed, 0.5f);
			this.crewDisable.SetActive(true);
			this.btnRevive.gameObject.SetActive(true);
			this.currentSaveStreakText.text = Gauntlet.preloss_consecutiveWins.ToString();
		}
		this.btnGauntlet.gameObject.SetActive(true);
		yield break;
	}

	/// <summary>
	/// Asks to buy the post-loss revive at GetPostLossReviveCost. After the purchase completes, it
	/// sends the revive request with the gauntlet's CanPreserveStreak flag and then locks the UI
	/// until the reply arrives.
	/// </summary>
	public void ReviveAfterLoss()
	{
		Gauntlet g = Account.Instance.character.ActiveGauntlet();
		PurchasePopupPanel.Build().Message(LanguageManager.Get("GauntletPurchaseEnhancedRevive")).Cost(g.GetPostLossReviveCost()).OnCompletion(delegate
		{
			GauntletMessages.ReviveAfterCrewContestLoss(g.gauntletId, g.contestData.GetChosenCrew().crewId, g.CanPreserveStreak(), new NetMsg.CallbackDelegate(this.OnReviveAfterLossReturn), new NetMsg.CallbackDelegate(ErrorPanel.DoStandardErrorUnlockUI));
			UIMgr.Instance.IsUILocked = true;
		}).Show();
	}

	/// <summary>
	/// Undoes ShowDebuff's loss state: it hides the revive button, clears the disabled overlay and
	/// tweens the avatar back to white.
	/// </summary>
	public void OnReviveAfterLossReturn(NetMsg.Response response)
	{
		this.btnRevive.gameObject.SetActive(false);
		UIMgr.Instance.IsUILocked = false;
		this.crewDisable.SetActive(false);
		this.debuffAvatar.GetComponent<Image>().DOColor(UIConfig.UIColor.White, 0.5f);
		UnityEngine.Object.Instantiate(this.reviveParticle, base.transform.position, Quaternion.identity);
	}

	/// <summary>
	/// Same request as ReviveAfterLoss, but it charges the base reviveCost, always passes false for
	/// the streak flag and refreshes the crew list on return.
	/// </summary>
	public void Revive()
	{
		Gauntlet g = Account.Instance.character.ActiveGauntlet();
		PurchasePopupPanel.Build().Message(LanguageManager.Get("GauntletPurchaseRevive")).Cost(g.reviveCost).OnCompletion(delegate
		{
			GauntletMessages.ReviveAfterCrewContestLoss(g.gauntletId, g.contestData.GetChosenCrew().crewId, false, new NetMsg.CallbackDelegate(this.OnReviveReturn), new NetMsg.CallbackDelegate(ErrorPanel.DoStandardErrorUnlockUI));
			UIMgr.Instance.IsUILocked = true;
		}).Show();
	}

	public void OnReviveReturn(NetMsg.Response response)
	{
		UIMgr.Instance.IsUILocked = false;
		this.PopulateCrewList();
	}

	/// <summary>
	/// Sends the same request as Revive at the same cost. The reply calls OnHealReturn instead, so
	/// the player card is refilled.
	/// </summary>
	public void Heal()
	{
		Gauntlet g = Account.Instance.character.ActiveGauntlet();
		PurchasePopupPanel.Build().Message(LanguageManager.Get("GauntletPurchaseHeal")).Cost(g.reviveCost).OnCompletion(delegate
		{
			GauntletMessages.ReviveAfterCrewContestLoss(g.gauntletId, g.contestData.GetChosenCrew().crewId, false, new NetMsg.CallbackDelegate(this.OnHealReturn), new NetMsg.CallbackDelegate(ErrorPanel.DoStandardErrorUnlockUI));
			UIMgr.Instance.IsUILocked = true;
		}).Show();
	}

	/// <summary>
	/// Refilling the player card re-reads the crew's debuff, so the red numbers, heal button and
	/// timer follow the server's updated state.
	/// </summary>
	public void OnHealReturn(NetMsg.Response response)
	{
		UIMgr.Instance.IsUILocked = false;
		this.PopulatePlayerDisplay();
		UnityEngine.Object.Instantiate(this.reviveParticle, this.playerDisplay.crewAvatar.transform.position, Quaternion.identity);
	}

	/// <summary>
	/// All three reward preview buttons open this same loot box info popup.
	/// </summary>
	public void ShowRewardPreview()
	{
		ItemInfoPopup.ShowLootBoxes(LanguageManager.Get("StimPackBonus"), LanguageManager.Get("StimPackDescription"));
	}

	/// <summary>
	/// Ticks once a second until it is stopped or the panel's object is deactivated. A null
	/// gauntlet skips the tick. While the refresh countdown is complete and the gauntlet is
	/// STARTED, each tick asks for a timer reset, whose callback redraws the crew list. The
	/// remaining time is written every tick.
	/// </summary>
	private IEnumerator UpdateRefreshTimer()
	{
		for (;;)
		{
			yield return Yielders.Seconds(1f);
			Gauntlet g = Account.Instance.character.ActiveGauntlet();
			if (g != null)
			{
				if (g.secondsToCrewRefresh.IsComplete && g.state == GauntletState.STARTED)
				{
					g.timerReset(new Gauntlet.GauntletCallback(this.UpdateRefreshReturn), true);
				}
				string time = g.secondsToCrewRefresh.FormatSecondsFromNow();
				this.timeToReviveTxt.text = time;
			}
		}
		yield break;
	}

	/// <summary>
	/// Unlocks the UI and redraws the crew list with the refreshed crew data.
	/// </summary>
	private void UpdateRefreshReturn()
	{
		UIMgr.Instance.IsUILocked = false;
		this.PopulateCrewList();
	}

	/// <summary>
	/// Tears down what OnEnter set up: it stops the music, closes the HUD and removes every
	/// listener added there. It then calls StopCoroutine for this panel's timer and for each crew
	/// slot's timer.
	/// </summary>
	protected override void OnExit()
	{
		base.OnExit();
		UISoundMgr.StopMusic(true);
		this.topHudBar.Close();
		this.btnEngage.onClick.RemoveAllListeners();
		this.btnReward.onClick.RemoveAllListeners();
		this.btnGauntlet.onClick.RemoveAllListeners();
		this.btnBack.onClick.RemoveAllListeners();
		this.btnDeselect.onClick.RemoveAllListeners();
		this.btnResults.onClick.RemoveAllListeners();
		this.btnResults2.onClick.RemoveAllListeners();
		this.btnRevive.button.onClick.RemoveAllListeners();
		this.btnHeal.button.onClick.RemoveAllListeners();
		this.rewardPreview.btn.onClick.RemoveAllListeners();
		this.streakRewardPreview.btn.onClick.RemoveAllListeners();
		this.streakRewardPreview2.btn.onClick.RemoveAllListeners();
		if (this.timerRunning)
		{
			base.StopCoroutine(this.UpdateRefreshTimer());
			this.timerRunning = false;
		}
		for (int i = 0; i < this.crewList.Length; i++)
		{
			this.crewList[i].StopCoroutine(this.crewList[i].UpdateRefreshTimer());
		}
	}
}
