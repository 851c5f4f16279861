/*
 * Builds and runs the end-of-mission results screen: crew cards, item and bonus loot, PvP battle
 * stats, mastery stars, level-up unlocks, and an ad-based double-rewards offer. The nested Builder
 * collects options and calls Show. Show either opens the panel through OpenPanel, which copies
 * callbacks and calls SetupPanel, or skips it when the static skipNext flag is set. SetupPanel
 * hides every section, picks one header path (level up, success, critical success or failure),
 * re-enables the matching sections and starts the coroutine chain AnimateCrewDelay → AnimateCrew →
 * AnimateLoot → AnimateSpecialRewards. Confirm buttons close the panel and pass their callback
 * through ShowLevelUpOrNext, so a pending LevelUpPanel appears first. OnExit clears the per-run
 * state and stops the coroutines.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DG.Tweening;
using JalvoLio.Ads;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using TMPro;

public class RewardsPanel : UIPanel
{
	public override UIMgr.LayerNames Layer
	{
		get { return UIMgr.LayerNames.HudPanel; }
	}

	//Objects to Show
	[Header("Objects for Show/Hide")]
	public DisplayObjects displayObjects;
	
	[Header("Buttons")]
	public Button actionBtn;
	public TextMeshProUGUI actionTxt;
	public Button secondaryBtn;
	public TextMeshProUGUI secondaryTxt;
	public Button levelActionBtn;
	public TextMeshProUGUI levelActionTxt;
	public Button levelSecondaryBtn;
	public TextMeshProUGUI levelSecondaryTxt;
	public Button doubleRewardsBtn;
	/// <summary>
	/// Mirrors SetupPanel's success argument; checkAdChannel reads it so the double-rewards button
	/// can only appear after a successful mission.
	/// </summary>
	public bool _missionSuccess;

	[Header("General")]
	public TextMeshProUGUI storyTxt;
	
	[Header("Success")]
	public TextMeshProUGUI successTxt;
	public ParticleSystem[] successParticles;
	public GameObject successEffects;
	
	[Header("CriticalSuccess")]
	public TextMeshProUGUI critSuccessTxt;
	public ParticleSystem[] critSuccessParticles;
	public GameObject critSuccessEffects;
	public GameObject critSuccessRewardContainer;

	[Header("Failure")]
	public TextMeshProUGUI failureTxt;
	public GameObject failEffects;	
	public ParticleSystem[] failParticles;
	public TextMeshProUGUI failBtnTitle;
	public Button failCrewBtn;
	public Button failCrewShopBtn;
	public Button failShipShopBtn;
	
	[Header("Level Up")]
	public LevelRewardItem levelUpFeatureUnlockPrefab;
	public RectTransform levelUpFeatureUnlockRoot;
	public ParticleSystem levelUpParticles;
	public TextMeshProUGUI levelUpNumber;
	public CanvasGroup shuttleUnlockGroup;
	
	[Header("Character Rewards")]
    public CanvasGroup characterRewardGroup;
    public RewardScrollView characterRewards;
	
	[Header("Crew")]
	public RectTransform crewCardRoot;
	public CrewCard crewCardPrefab;
	public CrewXpSlider crewXpSliderPrefab;

	[Header("Items")]
    public CanvasGroup itemRewardGroup;
    public RewardScrollView rewardsScroller;

    [Header("Bonus Items")]
    public CanvasGroup bonusRewardGroup;
    public RewardScrollView bonusrewardsScroller;

    [Header("FactionEvent Winner")]
    public CanvasGroup factionwinnerRewardGroup;
    public RewardScrollView factionwinScroller;

    [Header("Sounds")]
    public AudioClip successSound;
    public AudioClip failureSound;
    public AudioClip levelUpSound;
    
    [Header("PvP Results")]
    public TextMeshProUGUI pvpBigLabel;
    public TextMeshProUGUI pvpSmallLabel;
    public TextMeshProUGUI pvpRankTxt;
    public PVPStats playerPVPStats;
    public PVPStats enemyPVPStats;

	[Header("Difficulty Info")]
	public DifficultyLevelSprites difficultySprites;
	public TextMeshProUGUI difficultyUnlockedTxt;
	public TextMeshProUGUI difficultyTxt;
	public Image difficultyImg;
	public Image[] difficultyStars;
	public TextMeshProUGUI difficultyJackpotTxt;
	public TextMeshProUGUI difficultyJackpotMaxTxt;	
	public TextMeshProUGUI jackpotCompletionTxt;
	public CanvasGroup jackpotGroup;
	public Button difficultyPlayBtn;
	public TextMeshProUGUI difficultyPlayTxt;
	public CanvasGroup difficultyChallengeGroup;
	public Color scoreCompleteColor;
	public Color lockedColor;

	/// <summary>
	/// Gets its quest, mastery level, state and callbacks from SetupPanel only when a warp quest
	/// was passed to the Builder; otherwise its group is hidden.
	/// </summary>
	public WarpButtons warpButtons;
	public CanvasGroup warpButtonsGroup;

	//Sprites
	Sprite[] _difficultiesInOrder;     

    //Store data after panel setup
    CrewCard[] _crewCards;
    /// <summary>
    /// One XP slider is created per crew card by AnimateCrew, and only when the rewards carry
    /// crew_xp.
    /// </summary>
    CrewXpSlider[] _crewXpSliders;
	bool _isLevelUp;
	bool _isShuttle;
	/// <summary>
	/// The rewards that are handed on to LevelUpPanel when a confirm path runs while the
	/// character's levelUpEventHappened flag is set.
	/// </summary>
	Rewards _levelRewards;
	/// <summary>
	/// -1 means no quest; checkAdChannel offers doubling only when this is above -1, and OnExit
	/// puts it back to -1.
	/// </summary>
	private int _questId;
	/// <summary>
	/// Doubling is offered only when this equals 1 or -1; for example, factor 2 hides the button
	/// even for a successful quest.
	/// </summary>
	private int _factor;
	/// <summary>
	/// Copied in by Builder.OpenPanel, not by SetupPanel; the button handlers take a local copy
	/// before closing because OnExit nulls this field.
	/// </summary>
	private System.Action _onConfirm;
	private System.Action _onSecondaryConfirm;
	private Crew[] _crewMembers;
	private Rewards _rewards;
	private Pvp.Results _pvpResults;
	private ShipBattle.Stats.BattleStatistics _battleStats;
	private Quest.MasteryProgress _masteryProgress;
	private System.Action<Quest.MasteryLevel> _onPlayUnlocked;
	/// <summary>
	/// Kept so AnimateMasteryUnlocked can wait out the remaining star animation before replacing
	/// the stars.
	/// </summary>
	private DG.Tweening.Sequence _starSetupSequence;
	private Conflict.ConflictCompleteResponse _conflictProgress;
	private GameEvent.ExpeditionContent _expedition;
	private Dispute _dispute;
	/// <summary>
	/// A single Reward built in Start and reused on every AnimateLoot run; only its quantity
	/// changes, set from the rewards' character_xp.
	/// </summary>
	private Reward _captainXp;
	private Timeline.ReplayableQuest _warpQuest;
	private Quest.MasteryLevel _warpMasteryLevel;
	private TimelineQuestItem.QuestState _warpQuestState;
	private System.Action _onWarpComplete;
	/// <summary>
	/// Seconds AnimateSpecialRewards waits before its first popup; as a field with no initializer
	/// it starts at 0.
	/// </summary>
	private float INITIAL_LOOT_CALLOUT_WAIT;

	[HideInInspector]
	public bool asPreview;

	[HideInInspector]
	public static bool skipNext = false;

	[System.Serializable]
	public class CharacterItem
	{
		public GameObject obj;
		public TextMeshProUGUI label;
		public ItemDisplay item;

	}

	/// <summary>
	/// Pairs a ship icon with four sliders. SetStats and AnimateBattleStats index them in the fixed
	/// order damage dealt, hull remaining, shields recovered and hit percentage, so pvpSlider needs
	/// at least four entries.
	/// </summary>
	[System.Serializable]
	public class PVPStats
	{
		public WebSprite shipIcon;
		public PVPSlider[] pvpSlider;

		public void SetIcon(ImageRef image)
		{
			shipIcon.ImageRef = image;
		}

		public void SetStats(ShipBattle.Stats.ShipStats shipStats)
		{
			// longValue keeps the raw number next to the label text because AnimateBattleStats
			// later turns it into the slider fill.
			pvpSlider[0].value.text = shipStats.DamageDealt.ToString();
			pvpSlider[0].longValue = shipStats.DamageDealt;

			// Hull and hit values are shown as percentages and later divided by 100 for the fill;
			// damage and shields are shown as plain counts.
			pvpSlider[1].value.text = shipStats.PercentHullRemaining.ToString() + "%";
			pvpSlider[1].longValue = shipStats.PercentHullRemaining;

			pvpSlider[2].value.text = shipStats.ShieldsRecovered.ToString();
			pvpSlider[2].longValue = shipStats.ShieldsRecovered;

			pvpSlider[3].value.text = shipStats.HitPercentage.ToString() + "%";
			pvpSlider[3].longValue = shipStats.HitPercentage;
		}
	}

	/// <summary>
	/// Holds one stat row: the slider that is animated, its label and the raw value that the fill
	/// is computed from.
	/// </summary>
	[System.Serializable]
	public class PVPSlider
	{
		public Slider slider;
		public TextMeshProUGUI value;
		public long longValue;
	}

	[System.Serializable]
	public class DisplayObjects
	{
		[Header("Headers")]
		public GameObject failureHeader;
		public GameObject successHeader;
		public GameObject storyContent;
		public GameObject critSuccessGroup;

		[Header("Rewards")]
		public GameObject middleGroup;
		public GameObject crewRewards;
		public GameObject characterRewards;
		public GameObject itemRewards;
		public GameObject bonusRewards;
        public GameObject factionWinnerRewards;
		public GameObject levelUpRewards;
		public GameObject battleStats;
		
		[Header("Extras")]
		public GameObject failureInfo;
		public GameObject pvpResults;
		public GameObject difficultyInfo;
		public GameObject buttons;
		public GameObject levelUpInfo;

		/// <summary>
		/// SetupPanel calls this first, so every setup starts from a blank layout and only the
		/// sections its arguments justify are switched back on.
		/// </summary>
		public void HideAll()
		{
			levelUpInfo.SetActive(false);
			failureHeader.SetActive(false);
			successHeader.SetActive(false);
			critSuccessGroup.SetActive(false);
			storyContent.SetActive(false);
			crewRewards.SetActive(false);
			characterRewards.SetActive(false);
			itemRewards.SetActive(false);
			bonusRewards.SetActive(false);			
			factionWinnerRewards.SetActive(false);
			failureInfo.SetActive(false);
			difficultyInfo.SetActive(false);
			levelUpRewards.SetActive(false);
			pvpResults.SetActive(false);
			buttons.SetActive(false);
			battleStats.SetActive(false);
		}
	}

	[System.Serializable]
	public class DifficultyLevelSprites
	{
		/// <summary>
		/// Start copies standard, elite and epic, in that order, into _difficultiesInOrder. That
		/// array is indexed by a mastery level's integer value, so this order must match that
		/// enum's order.
		/// </summary>
		public Sprite standard;
		public Sprite elite;
		public Sprite epic;
		public Sprite locked;
	}

	//Unity methods
	void Start()
    {
		// Start registers every button handler once for the panel's lifetime, builds the
		// difficulty sprite table and the reusable captain XP reward, and turns the effect objects
		// off.
		ShowLevelUpEffects(false);

		actionBtn.onClick.AddListener(() => {
            // Snapshots the callback and level rewards before Close, because OnExit clears
            // _onConfirm and the delayed call still needs them.
            System.Action onConfirmAction = _onConfirm;
			Rewards levelRewards = _levelRewards;
			SelectExitType();
			StartCoroutine(OnConfirmDelay(onConfirmAction, levelRewards));
		});
		// Used instead of actionBtn on level-up screens. It always just closes, with no
		// shuttle-bay redirect, and then runs the same delayed confirm path.
		levelActionBtn.onClick.AddListener(() => {
			System.Action onConfirmAction = _onConfirm;
			Rewards levelRewards = _levelRewards;
			Close();
			StartCoroutine(OnConfirmDelay(onConfirmAction, levelRewards));
		});
        // The secondary path has no half-second delay: it closes and immediately shows the
        // level-up panel or runs the secondary callback.
        secondaryBtn.onClick.AddListener(() => {
            System.Action onConfirmAction = _onSecondaryConfirm;
            Rewards levelRewards = _levelRewards;
            Close();
			ShowLevelUpOrNext(levelRewards, onConfirmAction);
		});
		// Failure-info buttons leave the results flow entirely; the stored confirm callbacks are
		// not invoked on these paths.
		failCrewBtn.onClick.AddListener (() => {
			UIMgr.Instance.GotoPanel (typeof(CrewDetailsPanel));
			Close ();
		});
		failCrewShopBtn.onClick.AddListener (() => {
			StoreFront.OpenLayout("crew");
			Close ();
		});
		failShipShopBtn.onClick.AddListener (() => {
			StoreFront.OpenLayout("crew");
			Close ();
		});

		doubleRewardsBtn.onClick.AddListener(OnDoubleWithAd);

		// Only the three playable difficulties go into the lookup array; the locked sprite is not
		// part of it.
		_difficultiesInOrder = new Sprite[] {
			difficultySprites.standard,
			difficultySprites.elite,
			difficultySprites.epic
		};

		difficultyPlayBtn.onClick.AddListener(OnPlayUnlockedMastery);

		ShowSuccessEffects(false);
		ShowCriticalSuccessEffects(false);
		ShowFailEffects(false);
		// Must run before any AnimateLoot, since AnimateLoot writes into _captainXp.quantity.
		SetupXpAndCurrencyRewards();
	}

	/// <summary>
	/// Every time the panel appears, the reward groups are made transparent and the scrollers
	/// emptied, so AnimateLoot always fades in fresh content.
	/// </summary>
	protected override void OnEnter()
	{
		base.OnEnter ();

		itemRewardGroup.gameObject.SetActive (false);
		itemRewardGroup.alpha = 0f;
		bonusRewardGroup.alpha = 0f;
		characterRewardGroup.alpha = 0f;
        factionwinnerRewardGroup.alpha = 0f;

		characterRewards.Reset ();
		rewardsScroller.Reset ();
		bonusrewardsScroller.Reset ();
		factionwinScroller.Reset();
		// The subscription on the next line is removed in OnExit, so OnAdReset only fires while
		// the panel is showing.
		checkAdChannel();
		
		VideoAds.stt_rewarded_double_rewards.TimerReset += OnAdReset;
	}

	/// <summary>
	/// Decides whether the double-rewards button shows. All of these must hold: npe_complete is
	/// set, _questId is above -1, _factor is 1 or -1, the ad channel's TryReserve succeeds and the
	/// mission succeeded. Any other combination hides the button.
	/// </summary>
	void checkAdChannel(){
		print("Quest ID: " + _questId);
		print("Factor: " + _factor);
		print("Doublt Rewards: " + AdContext.Default.TryReserve(VideoAds.stt_rewarded_double_rewards));
		if (Account.Instance.npe_complete && _questId > -1 ) {

			if (_factor == 1 || _factor == -1) {
				if (AdContext.Default.TryReserve(VideoAds.stt_rewarded_double_rewards) && _missionSuccess) {
					doubleRewardsBtn.gameObject.SetActive (true);
				} else {
					doubleRewardsBtn.gameObject.SetActive (false);
				}
			} else {
				doubleRewardsBtn.gameObject.SetActive (false);
			}

			} else {
				doubleRewardsBtn.gameObject.SetActive (false);
			}
	}

	protected override void OnExit()
	{
		base.OnExit();
		// Returns the ad-related ids to the same -1 defaults the Builder uses, so a later panel
		// without a quest id never offers doubling.
		_questId = -1; 
		_factor = -1;
        _onConfirm = null;
		ShowSuccessEffects(false);
        _crewMembers = null;
        _rewards = null;
        _pvpResults = null;
	    _isShuttle = false;
        
        //If previous crew cards are still around, remove them
	    crewCardRoot.ClearChildren();
		levelUpFeatureUnlockRoot.ClearChildren();
	    
		ShowFailEffects(false);
		ShowSuccessEffects(false);
		ShowCriticalSuccessEffects(false);
		ShowLevelUpEffects(false);
		
		_masteryProgress = null;
		_onPlayUnlocked = null;
		_conflictProgress = null;
		
		//Stop particles for OUTRO
		if(successParticles != null)
			ParticleController(false, successParticles);

		if(critSuccessParticles != null)
			ParticleController(false, critSuccessParticles);

		if(failParticles != null)
			ParticleController(false, failParticles);

		if(levelUpParticles != null)
			levelUpParticles.Stop();

		//Stop coroutine
		StopAllCoroutines();
		Account.Instance.character.ClearAllTiredCrew();

		// Pairs with the subscription made in OnEnter.
		VideoAds.stt_rewarded_double_rewards.TimerReset -= OnAdReset;
	}

	//Controller to trigger particles for show/hide
    public void ParticleController(bool status, ParticleSystem[] particles)
    {
        // Plays every system when status is true and stops every one otherwise; the array must not
        // be null.
        for (int i = 0; i < particles.Length; i++)
        {
            if (status)
                particles[i].Play();
            else particles[i].Stop();
        }
    }

	//Select how to apply the onConfirm callback
	public void SelectExitType()
    {
		// For shuttle missions the shuttle bay panel is opened before this panel closes. Other
		// missions just close.
		if (_isShuttle) {
			UIMgr.Instance.GotoPanel (typeof(ShuttleBayPanel));
		}
        Close();
    }

	/// <summary>
	/// The default half-second delay separates the close of this panel from whatever the confirm
	/// callback or LevelUpPanel opens next.
	/// </summary>
	IEnumerator OnConfirmDelay(System.Action onConfirmAction, Rewards levelRewards, float timeDelay = 0.5f)
    {
		yield return new WaitForSeconds (timeDelay);
		ShowLevelUpOrNext(levelRewards, onConfirmAction);
	}

	/// <summary>
	/// This is the single hand-off point after the results screen. When the account's
	/// levelUpEventHappened flag is set, LevelUpPanel shows and receives next as its own confirm,
	/// so next runs after it. Otherwise next runs directly. A null next just ends the flow.
	/// </summary>
	void ShowLevelUpOrNext(Rewards levelRewards, System.Action next) {
		if (Account.Instance.character.levelUpEventHappened) {
			LevelUpPanel.Build()
				.LevelRewards(levelRewards)
				.OnConfirm(next)
				.Show();
		} else if (next != null) {
			next();
		}
	}

	void ShowSuccessEffects(bool show)
    {
		if(successEffects != null)
        {
			successEffects.SetActive(show);
			ParticleController(true, successParticles);
        }
    }

	/// <summary>
	/// Critical success also toggles the extra reward container, which other headers never show.
	/// </summary>
	void ShowCriticalSuccessEffects(bool show)
    {
        if (critSuccessEffects != null)
        {
	        critSuccessEffects.SetActive(show);
			ParticleController(true, critSuccessParticles);
        }

	    if (critSuccessRewardContainer != null)
	    {
		    critSuccessRewardContainer.SetActive(show);
	    }
    }

	void ShowFailEffects(bool show)
    {
	    if (failEffects != null)
	    {
		    failEffects.SetActive(show);
		    ParticleController(true, failParticles);
	    }
		ParticleController(true, failParticles);
    }

    void ShowLevelUpEffects(bool show)
    {
		// The level-up look reuses the success effect object and adds its own particle system on
		// top.
		ShowSuccessEffects (show);
		if (levelUpParticles != null) {
			if (show) {
				levelUpParticles.Play ();
			} else {
				levelUpParticles.Stop ();
			}
		}
    }

	//Methods for panel setup
	private void SetupPanel(Crew[] crewMembers, Rewards rewards, string narrativeTxt = "", bool success = true, bool isLevelUp = false, Rewards levelRewards = null, Pvp.Results pvpResults = null, Quest.QuestType fromQuestType = Quest.QuestType.Invalid, Quest.MasteryProgress masteryProgress = null, System.Action<Quest.MasteryLevel> onPlayUnlocked = null, Conflict.ConflictCompleteResponse conflictProgress = null, Dispute dispute = null, Timeline.ReplayableQuest warpQuest = null, Quest.MasteryLevel warpMasteryLevel = Quest.MasteryLevel.Invalid, TimelineQuestItem.QuestState warpQuestState = TimelineQuestItem.QuestState.locked, System.Action onWarpComplete = null, ShipBattle.Stats.BattleStatistics battleStats = null, GameEvent.ExpeditionContent expedition = null, int questId = -1, int factor = -1)
	{

		//Hided all active objects
		displayObjects.HideAll();

		// Only Builder.OpenPanel calls this, after it has set _onConfirm, _isShuttle and
		// _onSecondaryConfirm; those fields steer the header choice and button visibility below.
		_missionSuccess = success;

		//Assign isLevelUp/levelUpRew
		_isLevelUp = isLevelUp;
		_levelRewards = levelRewards;
		_pvpResults = pvpResults;
		_masteryProgress = masteryProgress;
		_onPlayUnlocked = onPlayUnlocked;
		_dispute = dispute;

		_battleStats = battleStats;
		_expedition = expedition;

		_questId = questId;
		_factor = factor;

		_conflictProgress = conflictProgress;

		// The button strip is shown on every path, including level-up and failure.
		displayObjects.buttons.SetActive(true);

		//Warp button
		if (warpButtons != null && warpQuest != null) {
			warpButtons._quest = warpQuest;
			warpButtons._masteryLevel = warpMasteryLevel;
			warpButtons._state = warpQuestState;
			// A warp closes this panel. _aroundWarp wraps the continuation in ShowLevelUpOrNext,
			// so a pending level-up panel is shown before the warp continues.
			warpButtons._onWarp = Close;
			warpButtons._onWarpComplete = onWarpComplete;
			warpButtons._aroundWarp = (System.Action next) => {
				ShowLevelUpOrNext(levelRewards, next);
			};
			warpButtons.Show();
			// The warp buttons are set up but kept hidden when the warp quest's mission is a cadet
			// challenge.
			warpButtonsGroup.SetVisible(!warpButtons._quest.GetMission().IsCadetChallenge);
		} else {
			warpButtonsGroup.SetVisible(false);
		}

		//Show headers based on results
		if (!_isLevelUp)
		{
			if (!success)
			{
				// A failed shuttle mission under the rework is shown as a completed mission with
				// the success sound and improve-crew help, not as a failure.
				if (_isShuttle && Account.Instance.environment.shuttleReworkEnabled) {
					displayObjects.failureInfo.SetActive (true);
					failBtnTitle.text = LanguageManager.instance.GetValue ("ImproveCrew");
					ShowMissionCompleteHeader ();
					if (successSound != null) {
						UISoundMgr.PlayClip (successSound);
					}
				} else {
					// A PvP loss shows only the failure header; the improve-crew or improve-ship
					// help appears only for non-PvP failures.
					if (_pvpResults == null) {
						displayObjects.failureInfo.SetActive (true);
						// Ship battle quests point the failure help at the ship shop button and
						// hide the crew shop button; every other quest type does the opposite.
						bool showShipBattleOption = fromQuestType == Quest.QuestType.ShipBattleQuest;
						failBtnTitle.text = showShipBattleOption ? LanguageManager.instance.GetValue ("ImproveShip") : LanguageManager.instance.GetValue ("ImproveCrew");
						failCrewShopBtn.gameObject.SetActive (!showShipBattleOption);
						failShipShopBtn.gameObject.SetActive (showShipBattleOption);
					}
					ShowFailureHeader ();
					// Overrides any earlier checkAdChannel result, so doubling is never offered on
					// a failure.
					doubleRewardsBtn.gameObject.SetActive (false);
					if (failureSound != null) {
						UISoundMgr.PlayClip (failureSound);
					}
				}
			}
			else
			{
				// Successful shuttle missions under the rework always get the critical success
				// header instead of the plain one.
				if (_isShuttle && Account.Instance.environment.shuttleReworkEnabled) {
					ShowCriticalSuccessHeader ();					
				} else {
					ShowSuccessHeader ();
				}
				if (successSound != null) {
					UISoundMgr.PlayClip (successSound);
				}
				// Mastery info appears only on non-level-up successes that carry progress data;
				// SetupMasteryInfo relies on that progress being non-null.
				if (_masteryProgress != null && _masteryProgress.progress != null) {
					displayObjects.difficultyInfo.SetActive (true);
					SetupMasteryInfo (fromQuestType);
				}
			}
		}
		else
		{
			UISoundMgr.PlayClip(levelUpSound);
			// Clearing the flag here stops ShowLevelUpOrNext from opening LevelUpPanel again after
			// this panel's own level-up screen.
			Account.Instance.character.levelUpEventHappened = false;
			ShowLevelUpHeader();
			
			//Level up, let's show what's new
			displayObjects.levelUpInfo.SetActive(true);
			levelUpNumber.text = Account.Instance.character.level.ToString();
			displayObjects.levelUpRewards.SetActive(true);
			
			//Add feature if userlevel and featureunlocklevel are the same
			levelUpFeatureUnlockRoot.ClearChildren();
			// Adds one unlock item for each configured feature whose unlock level equals the new
			// character level. For example, level 10 with two features set to unlock at 10 gives
			// two items.
			var features = ConfigFromServer.Instance.featuresUnlockConfig.gameFeatures;
			List<string> feature_keys = new List<string>(features.Keys);
			
			ConfigFromServer.FeaturesUnlockConfig.GameFeature feature;
			foreach (var feat in feature_keys)
			{
				ConfigFromServer.FeaturesUnlockConfig.GameFeature configItem = features[feat];
				feature = (ConfigFromServer.FeaturesUnlockConfig.GameFeature)configItem;
				if (feature.characterUnlockLevel == Account.Instance.character.level)
				{
					AttachFeatureUnlock(feature);
				}
			}
		}

		// PvP results and crew cards are exclusive: with PvP results, _crewMembers keeps its
		// previous value (null after OnExit), so AnimateCrew makes no cards.
		if (_pvpResults != null)
		{
			SetupPvpInfo ();
		}
		else
		{
			_crewMembers = crewMembers;
			displayObjects.crewRewards.SetActive(_crewMembers != null);
		}

		_rewards = rewards;
		// A section is shown only when its list exists; with null rewards all three stay hidden
		// from HideAll.
		if (_rewards != null)
		{
			displayObjects.itemRewards.SetActive(_rewards.loot != null);
			displayObjects.bonusRewards.SetActive(_rewards.stim_pack_loot != null);
            displayObjects.factionWinnerRewards.SetActive(_rewards.event_winner_loot != null);
		}

		// Narrative (optional, only used for event quest rewards currently)
		displayObjects.storyContent.SetActive(!string.IsNullOrEmpty(narrativeTxt));
		storyTxt.text = narrativeTxt;

		// Level-up screens use the level buttons; other screens use actionBtn, plus secondaryBtn
		// only when a secondary callback was given. The crew and loot animation chain starts half
		// a second later.
		levelActionBtn.gameObject.SetActive(_isLevelUp);
		SetupSecondaryLevelActionButton();
		actionBtn.gameObject.SetActive(!_isLevelUp);
		secondaryBtn.gameObject.SetActive(_onSecondaryConfirm != null && !_isLevelUp);

		//Start loot animation sequence
		StartCoroutine(AnimateCrewDelay(0.5f));
	}

	private void SetupPvpInfo()
    {
		if (_pvpResults != null)
		{
			displayObjects.pvpResults.SetActive(true);
			
			// The rank labels compare the division's previous and current rank. For example, 3 → 5
			// shows the rank-up text with the new-rank label, 5 → 5 leaves the big label empty and
			// shows your-rank, and 5 → 3 shows only the new-rank label.
			Pvp.Division division = Account.Instance.character.FindPvpDivision(_pvpResults.divisionId);
			int prevRank = division.previousRank;
			int newRank = division.rank;
			
			pvpRankTxt.text = newRank.ToString();
			pvpBigLabel.text = newRank > prevRank ? LanguageManager.instance.GetValue("PvpRankUp") : string.Empty;
			pvpSmallLabel.text = newRank != prevRank ? LanguageManager.instance.GetValue("PvpNewRank") : LanguageManager.instance.GetValue("PvpYourRank");

			if (_battleStats != null)
			{
				displayObjects.battleStats.SetActive (true);

				// Each side's icon and the four stat labels are filled in; the raw values stored
				// in the sliders feed AnimateBattleStats.
				playerPVPStats.SetIcon (_battleStats.player.Icon);
				playerPVPStats.SetStats (_battleStats.player);

				enemyPVPStats.SetStats (_battleStats.enemy);
				enemyPVPStats.SetIcon (_battleStats.enemy.Icon);

				// Sliders are snapped to zero first so the coroutine visibly fills them. The loop
				// counts the player's sliders, so the enemy needs at least as many.
				for (int i = 0; i < playerPVPStats.pvpSlider.Length; i++) {
					PVPSlider pvpSlider = playerPVPStats.pvpSlider [i];
					PVPSlider enemySlider = enemyPVPStats.pvpSlider [i];

					pvpSlider.slider.DOValue (0f, 0.01f);
					enemySlider.slider.DOValue (0f, 0.01f);
				}

				StartCoroutine (AnimateBattleStats ());
			}

			// PvP overwrites the shared header texts with the victory and failed strings,
			// whichever header ends up visible.
			failureTxt.text = LanguageManager.instance.GetValue("Failed");
			successTxt.text = LanguageManager.instance.GetValue("Victory");
		}
	}

	/// <summary>
	/// Fills the four stat rows one after another, half a second apart. Damage and shields show
	/// each side's share of the combined total: damage 300 vs 100 gives 0.75 and 0.25, and a total
	/// of 0 gives both 0. Hull and hit are each side's own percentage over 100.
	/// </summary>
	private IEnumerator AnimateBattleStats()
	{
		yield return new WaitForSeconds (0.5f);

		PVPSlider playerSlider = playerPVPStats.pvpSlider [0];
		PVPSlider enemySlider = enemyPVPStats.pvpSlider [0];

		long totalValue = playerSlider.longValue + enemySlider.longValue;

		float playerPercent = totalValue != 0 ? (float)playerSlider.longValue / (float)totalValue : 0f;
		float enemyPercent = totalValue != 0 ? (float)enemySlider.longValue / (float)totalValue : 0f;

		playerSlider.slider.DOValue (playerPercent, 0.5f);
		enemySlider.slider.DOValue (enemyPercent, 0.5f);

		yield return new WaitForSeconds (0.5f);

		//hull
		playerSlider = playerPVPStats.pvpSlider [1];
		enemySlider = enemyPVPStats.pvpSlider [1];

		playerPercent = playerSlider.longValue / 100.0f;
		enemyPercent = enemySlider.longValue / 100.0f;

		// Duration scales with the fill: 80% hull animates to 0.8 over 0.4 s, a full bar takes 0.5
		// s, and 0% snaps instantly.
		playerSlider.slider.DOValue (playerPercent, playerPercent/2.0f);
		enemySlider.slider.DOValue (enemyPercent, enemyPercent/2.0f);

		yield return new WaitForSeconds (0.5f);

		//shields
		playerSlider = playerPVPStats.pvpSlider [2];
		enemySlider = enemyPVPStats.pvpSlider [2];

		totalValue = playerSlider.longValue + enemySlider.longValue;

		playerPercent = totalValue != 0 ? (float)playerSlider.longValue / (float)totalValue : 0f;
		enemyPercent = totalValue != 0 ? (float)enemySlider.longValue / (float)totalValue : 0f;

		playerSlider.slider.DOValue (playerPercent, 0.5f);
		enemySlider.slider.DOValue (enemyPercent, 0.5f);

		yield return new WaitForSeconds (0.5f);

		//hit chance
		playerSlider = playerPVPStats.pvpSlider [3];
		enemySlider = enemyPVPStats.pvpSlider [3];

		playerPercent = playerSlider.longValue / 100.0f;
		enemyPercent = enemySlider.longValue / 100.0f;

		playerSlider.slider.DOValue (playerPercent, playerPercent/2.0f);
		enemySlider.slider.DOValue (enemyPercent, enemyPercent/2.0f);

		yield return new WaitForSeconds (0.5f);
	}

	/// <summary>
	/// Listeners are removed on every setup, so repeated openings never stack more than one shuttle
	/// handler on the secondary level button.
	/// </summary>
	private void SetupSecondaryLevelActionButton()
	{
		levelSecondaryBtn.gameObject.SetActive(false);
		levelSecondaryBtn.onClick.RemoveAllListeners();
		shuttleUnlockGroup.alpha = 0f;
		if (_isLevelUp)
		{
			var features = ConfigFromServer.Instance.featuresUnlockConfig.gameFeatures;
			List<string> feature_keys = new List<string>(features.Keys);

			ConfigFromServer.FeaturesUnlockConfig.GameFeature feature;
			foreach (var feat in feature_keys)
			{
				ConfigFromServer.FeaturesUnlockConfig.GameFeature configItem = features[feat];
				feature = (ConfigFromServer.FeaturesUnlockConfig.GameFeature)configItem;
				// The shuttle-bay button and unlock banner appear only when the new level equals
				// the unlock level of the feature with symbol gf_shuttleadventures.
				if (feature.characterUnlockLevel == Account.Instance.character.level && feature.symbol == "gf_shuttleadventures")
				{
					SecondaryLevelactionButtonShuttles();
					shuttleUnlockGroup.alpha = 1f;
				}
			}
		}
	}

	private void SecondaryLevelactionButtonShuttles()
	{
		levelSecondaryBtn.gameObject.SetActive(true);
		string secondaryActionTxt = LanguageManager.instance.GetValue("RewardsVisitFactionMissions");
		levelSecondaryTxt.text = secondaryActionTxt;
		levelSecondaryBtn.onClick.AddListener(() => {
			Close();
			UIMgr.Instance.TogglePanel(typeof(ShuttleBayPanel));
			shuttleUnlockGroup.alpha = 0f;
		});
	}

	/// <summary>
	/// First shows the level just played with its stars, completion text and optional jackpot. If a
	/// new mastery level was unlocked and is not locked, AnimateMasteryUnlocked later swaps the
	/// display to it.
	/// </summary>
	private void SetupMasteryInfo(Quest.QuestType fromQuestType = Quest.QuestType.Invalid)
	{
		difficultyUnlockedTxt.gameObject.SetActive(false);

		//Difficulty
		string masteryName = MasteryUtils.ToLocalizedName(_masteryProgress.progress.level);
		difficultyTxt.text = masteryName;
		// Indexes the three-sprite array by the level's integer value, so a level outside 0–2
		// would throw here.
		difficultyImg.sprite = _difficultiesInOrder[(int)_masteryProgress.progress.level];
		SetCompletionStars();
		difficultyChallengeGroup.SetVisible(true);

		//Completion text
		int gainedStars = System.Math.Max(_masteryProgress.progress.before.progress, _masteryProgress.progress.after.progress);
		string starKey = null;
		if (gainedStars > 0 && gainedStars <= 3)
		{
			string gameType = null;
			if (fromQuestType == Quest.QuestType.Conflict)
			{
				gameType = "Conflict";
			}
			else if (fromQuestType == Quest.QuestType.ShipBattleQuest)
			{
				gameType = "ShipBattle";
			}
			if (!string.IsNullOrEmpty(gameType))
			{
				starKey = "StarSatisfaction_" + gameType + gainedStars;
			}
		}
		jackpotCompletionTxt.text = starKey != null ? LanguageManager.Get(starKey) : string.Empty;

		//Jackpot
		if(_conflictProgress != null && _conflictProgress.jackpotProgress != null && _conflictProgress.jackpotProgress.after.goal > 0)
		{
			jackpotGroup.gameObject.SetActive(true);
			UpdateCompletionFields();
		}
		else
			jackpotGroup.gameObject.SetActive(false);

		//Play would be better to show after result...
		difficultyPlayBtn.gameObject.SetActive(false);
		if (Account.Instance.npe_complete
		 && _masteryProgress.masteryUnlocked != Quest.MasteryLevel.Invalid
		 && !MasteryUtils.LevelLocked(_masteryProgress.masteryUnlocked))
		{
			StartCoroutine(AnimateMasteryUnlocked());
		}
	}

	private IEnumerator AnimateMasteryUnlocked()
	{
		// Waits for whatever is left of the star animation. For example, a 2.0 s sequence with 0.5
		// s elapsed waits 1.5 s, then 2 s more, before switching to the unlocked level.
		if (_starSetupSequence != null && !_starSetupSequence.IsComplete())
		{
			yield return Yielders.Seconds(_starSetupSequence.Duration() - _starSetupSequence.Elapsed());
		}

		yield return Yielders.Seconds(2.0f);

		difficultyUnlockedTxt.gameObject.SetActive(true);
		var difficultyName = MasteryUtils.ToLocalizedName(_masteryProgress.masteryUnlocked);
		difficultyTxt.text = difficultyName;
		// The panel now describes the unlocked level: its name and sprite replace the played
		// level's, the stars reset to locked, the challenge group hides and the play button offers
		// the new level.
		difficultyImg.sprite = _difficultiesInOrder[(int)_masteryProgress.masteryUnlocked];
		ClearCompletionStars();
		difficultyChallengeGroup.SetVisible(false);

		difficultyPlayBtn.gameObject.SetActive(true);

		difficultyPlayTxt.text = LanguageManager.Get("PlayMastery", difficultyName);
	}

	private void SetCompletionStars()
	{
		// Missing before or after data counts as 0% complete.
		float beforeCompleted = 0;
		float afterCompleted = 0;

		if (_masteryProgress.progress != null)
		{
			if (_masteryProgress.progress.before != null)
			{
				beforeCompleted = _masteryProgress.progress.before.PercentComplete;
			}

			if (_masteryProgress.progress != null &&
				_masteryProgress.progress.after != null)
			{
				afterCompleted = _masteryProgress.progress.after.PercentComplete;
			}
		}

		// A short lead-in, then each newly earned star is appended so stars light up one after
		// another.
		_starSetupSequence = DOTween.Sequence();
		_starSetupSequence.AppendInterval(0.25f);
		for (int i = 0; i < difficultyStars.Length; ++i)
		{
			// Each star owns an equal slice of 100%. With three stars the thresholds are 33.3,
			// 66.7 and 100, so before 40 and after 70 lights the first at once and animates only
			// the second.
			SetupStar(difficultyStars[i], (i + 1.0f) / difficultyStars.Length * 100.0f, beforeCompleted, afterCompleted, ref _starSetupSequence);
		}
	}

	private void SetupStar(Image star, float threshold, float before, float after, ref DG.Tweening.Sequence sequence)
	{
		// Stars already earned before the run are coloured instantly; only a star crossed during
		// this run, between before and after, gets a colour tween with a joined punch-scale.
		star.color = before >= threshold ? scoreCompleteColor : lockedColor;

		if (after >= threshold && before < threshold)
		{
			sequence.Append(star.DOColor(scoreCompleteColor, 1.5f));
			sequence.Join(star.transform.DOPunchScale(new Vector3(1f, 1.2f, 1f), 0.25f, 1, 0.2f).SetEase(Ease.OutCubic));
		}
	}

	private void ClearCompletionStars()
	{
		// Touches indices 0 to 2 directly, so difficultyStars needs at least three entries.
		Image star = difficultyStars[0];
		star.color = lockedColor;
		star = difficultyStars[1];
		star.color = lockedColor;
		star = difficultyStars[2];
		star.color = lockedColor;
	}

	//Update the displays for Jackpot
	private void UpdateCompletionFields()
	{
		// For example, progress 4 of goal 10 shows 4 and /10.
		difficultyJackpotTxt.text = _conflictProgress.jackpotProgress.after.progress.ToString();
		difficultyJackpotMaxTxt.text = string.Format("/{0}", _conflictProgress.jackpotProgress.after.goal);
	}

	private void OnPlayUnlockedMastery()
	{
		// Each guard silently ignores the click when there is no unlocked level or no callback to
		// receive it.
		if (_masteryProgress == null) {
			return;
		}

		if (_masteryProgress.masteryUnlocked == Quest.MasteryLevel.Invalid) {
			return;
		}

		if (_onPlayUnlocked == null) {
			return;
		}

		// The callback is bound to the unlocked level now, then run after close through the same
		// delayed, level-up-aware path as the main confirm button.
		var levelUpOnConfirmAction = PlayUnlockedAtMastery(_masteryProgress.masteryUnlocked, _onPlayUnlocked);
		var levelUpRewards = _levelRewards;
		Close();
		StartCoroutine(OnConfirmDelay(levelUpOnConfirmAction, levelUpRewards));
	}

	private System.Action PlayUnlockedAtMastery(Quest.MasteryLevel level, System.Action<Quest.MasteryLevel> callback)
	{
		// Captures level, so the later call receives the level that was unlocked when the button
		// was pressed.
		return ()=>{ callback(level); };
	}

    //Public methods to show and animate the elements
	public void PlayCriticalSuccessAnimation()
    {
		if(critSuccessParticles != null)
			ParticleController(true, critSuccessParticles);
    }

    //Animate crew members
    IEnumerator AnimateCrewDelay(float timeDelay = 0.25f)
    {
	    yield return new WaitForSeconds(timeDelay);
	    AnimateCrew();
    }
	
	/// <summary>
	/// Creates one card per entry in _crewMembers. Null entries give inactive cards, so the card
	/// order still matches the array. Cards fade in 0.33 s apart (the third starts at 0.66 s), and
	/// each one starts its XP animation when its fade ends. AnimateLoot starts right away, whether
	/// or not there are crew members.
	/// </summary>
	public void AnimateCrew()
    {
        if (_crewMembers != null)
        {
	        for (int i = 0; i < _crewMembers.Length; ++i)
	        {
		        var crew = _crewMembers[i];
		        var cardObj = Object.Instantiate<CrewCard>(crewCardPrefab);
		        cardObj.transform.SetParent(crewCardRoot);
		        cardObj.transform.Reset();

		        CrewXpSlider xpSlider = null;
		        // XP sliders exist only when the rewards carry crew XP; a card whose crew has no
		        // XP entry keeps its slider without animating it.
		        if (_rewards != null && _rewards.crew_xp != null)
		        {
			        xpSlider = Object.Instantiate<CrewXpSlider>(crewXpSliderPrefab);
			        xpSlider.transform.SetParent(cardObj.transform);
			        xpSlider.transform.Reset();
		        }

		        if (cardObj != null)
		        {
			        cardObj.gameObject.SetActive(crew != null);
			        
			        if(crew != null)
			        {  
				        cardObj.crew = crew;
				        
				        // Expedition-specific decoration is applied only when the card prefab has
				        // that component.
				        ExpeditionCrewCardDecorator decorator = cardObj.GetComponent<ExpeditionCrewCardDecorator>();
				        if (decorator != null) {
					        decorator.Init(_expedition, cardObj);
				        }
				        
				        // The null-conditional means a null reward set yields no XP entry, and the
				        // fade callback then skips the XP animation.
				        Rewards.CrewXPReward xpReward = _rewards?.XpForCrew(crew.id);
				        cardObj.FindOrCreate<CanvasGroup>().DOFade(1f, 0.33f).ChangeStartValue(0f).SetDelay(0.33f*i).OnComplete(() => {
					        if (xpSlider != null && xpReward != null)
					        {
						        StartCoroutine(xpSlider.AnimateXpGain(crew, xpReward.xp, xpReward.stim_pack_xp));
					        }
				        });
			        }
		        }
	        }
        }
		StartCoroutine (AnimateLoot ());
	}

	void OnDoubleWithAd() 
	{
		// The ad callback always sends a View event with the quest id, then branches on whether
		// the ad completed.
		AdContext.Default.ShowAd(VideoAds.stt_rewarded_double_rewards, delegate(bool complete) {

			new TalreRia.CustomEvent("View")
				.Category ("Ads")
				.Subcategory ("Away Mission Double Rewards")
				.ValueInt (_questId)
				.Send ();
			
			if (complete) {

				// On completion the server is asked to double this quest's rewards; the returned
				// loot is merged into _rewards.loot and the loot animation runs again. A request
				// error goes to the standard error handler.
				MissionMessages.DoubleRewards(_questId, delegate(NetMsg.Response response) {
					var ephemeralResponse = new Rewards.EphemeralResponse();
					response.DeserializeInto(ephemeralResponse);
					AddRewards(ephemeralResponse.rewards.loot);
					StartCoroutine (AnimateLoot ());

					doubleRewardsBtn.gameObject.SetActive(true);
					
					// Formats the returned loot for the Complete event. For example, two rewards
					// give {rewards: [{symbol: A, quantity: 5}, {symbol: B, quantity: 1}]}.
					StringBuilder sb = new StringBuilder();
					sb.Append("[");

					bool first = true;
					foreach(Reward r in ephemeralResponse.rewards.loot) {
						if(first) {
							first = false;
						} else {
							sb.Append(", ");
						}
						string credits = string.Format("{{symbol: {0}, quantity: {1}}}", r.symbol, r.quantity.ToString());
						sb.Append(credits);
					}

					sb.Append("]");

					string value = string.Format("{{rewards: {0}}}", sb.ToString());
					new TalreRia.CustomEvent("Complete")
						.Category ("Ads")
						.Subcategory ("Away Mission Double Rewards")
						.Value (value)
						.ValueInt (_questId)
						.Send ();
					warpButtons.UpdateWarpButtons();

				}, ErrorPanel.DoStandardErrorUnlockUI);

			} else {
			
				new TalreRia.CustomEvent("Failed")
					.Category ("Ads")
					.Subcategory ("Away Mission Double Rewards")
					.ValueInt (_questId)
					.Send ();
			}

		});
	}

	/// <summary>
	/// Merges by symbol: matching entries add quantities, and new symbols are appended. For
	/// example, existing A×100 plus new A×100 and B×1 gives A×200 and B×1. _rewards.loot must be
	/// non-null.
	/// </summary>
	private void AddRewards(List<Reward> newRewards)
	{
		foreach (Reward r1 in newRewards) {
			bool found = false;
			foreach (Reward r2 in _rewards.loot) {
				if (r1.symbol == r2.symbol) {
					r2.quantity += r1.quantity;
					found = true;
					break;
				}
			}
			if (!found)
			{
				_rewards.loot.Add (r1);
			}
		}
	}

	//Animate Rewards panel
	private void SortRewards(List<Reward> rewards)
	{
		// Adhoc algorithm for ordering that respects the desired
		// order of currency in the StandardSortOrder.
		rewards.Sort(delegate(Reward r1, Reward r2) {
			// Currencies come first, ordered by their position in StandardSortOrder. A currency
			// missing from that order gets index -1 and so sorts ahead of the listed ones.
			// Non-currencies follow, highest rarity first.
			if (r1.type == Reward.Type.currency && r2.type == Reward.Type.currency) {
				var c1 = CurrencyUtils.FromString(r1.symbol);
				var c2 = CurrencyUtils.FromString(r2.symbol);
				var c1i = System.Array.FindIndex<Currency>(CurrencyUtils.StandardSortOrder, x => x == c1);
				var c2i = System.Array.FindIndex<Currency>(CurrencyUtils.StandardSortOrder, x => x == c2);
				return c1i.CompareTo(c2i);
			} else if (r1.type == Reward.Type.currency) {
				return -1;
			} else if (r2.type == Reward.Type.currency) {
				return 1;
			} else {
				return r2.rarity.CompareTo(r1.rarity);
			}
		});
	}
	
	/// <summary>
	/// Returns early when SkipLootAnimation says there is nothing worth showing. Otherwise it
	/// builds the main reward list, fades in the item group and fills its scroller, then does the
	/// same for bonus and event-winner loot 0.25 s apart, and finally starts AnimateSpecialRewards.
	/// </summary>
	IEnumerator AnimateLoot()
	{
		if (SkipLootAnimation()) {
			yield break;
		}

		// ----- Always setup loot rewards first ------
		var filteredRewards = new List<Reward>();
		if (_rewards.loot != null && _rewards.loot.Count > 0) {
			// Sorts a copy so _rewards.loot keeps its server order, which AnimateSpecialRewards
			// walks through later.
			var copy = new List<Reward>(_rewards.loot);
			SortRewards(copy);
			filteredRewards.AddRange(copy);
		}
		if (_rewards.character_xp > 0) {
			_captainXp.quantity = _rewards.character_xp;
			// Inserted after sorting, so captain XP always leads the list, even ahead of other
			// currencies.
			filteredRewards.Insert(0, _captainXp);
		}
		
		yield return Yielders.Seconds(0.25f);
		
		itemRewardGroup.DOFade(1f, 0.05f).OnStart(() => {
			itemRewardGroup.gameObject.SetActive(true);
		}).OnComplete(() => {
			if (rewardsScroller != null) {
				rewardsScroller.Set(filteredRewards.ToArray(), true, asPreview);
			}
		});

		if (_rewards.stim_pack_loot != null && _rewards.stim_pack_loot.Count > 0)
		{
			yield return Yielders.Seconds(0.25f);

			bonusRewardGroup.DOFade (1f, 0.05f).OnComplete (() => {
				if (bonusrewardsScroller != null) {
					bonusrewardsScroller.Set (_rewards.stim_pack_loot.ToArray(), true, asPreview);
				}
			});
		}
        if(_rewards.event_winner_loot != null && _rewards.event_winner_loot.Count > 0)
        {
			yield return Yielders.Seconds(0.25f);
			
			factionwinnerRewardGroup.DOFade (1f, 0.05f).OnComplete (() => {
				if (factionwinScroller != null) {
					factionwinScroller.Set (_rewards.event_winner_loot.ToArray(), true, asPreview);
				}
			});
        }
		
		StartCoroutine(AnimateSpecialRewards());
	}
	
	/// <summary>
	/// Skips when rewards are null, or when loot and stim-pack loot are both empty and character XP
	/// is 0. It also skips when the only loot is a single conflict_energy reward and the character
	/// is below the unlock level of gf_shuttleadventures. Event-winner loot alone does not prevent
	/// skipping.
	/// </summary>
	private bool SkipLootAnimation()
	{
		var targetLevel = ConfigFromServer.Instance.featuresUnlockConfig.GetUnlockLevelForFeature("gf_shuttleadventures");
		if (_rewards == null ||
		    (((_rewards.loot == null || _rewards.loot.Count == 0) &&
		      (_rewards.stim_pack_loot == null || _rewards.stim_pack_loot.Count == 0) && _rewards.character_xp == 0) ||
		     (_rewards.loot != null && _rewards.loot.Count == 1 && _rewards.loot[0].type == Reward.Type.conflict_energy && Account.Instance.character.level < targetLevel))) {
			return true;
		}

		return false;
	}

	/// <summary>
	/// Walks the loot in its original order and pops up crew, ship and Event rewards. Each popup
	/// adds 2 s to the 0.2 s per-item pause, so the list currency, crew, item takes 0.2 + 2.2 + 0.2
	/// = 2.6 s.
	/// </summary>
	IEnumerator AnimateSpecialRewards()
	{
		//Wait till specific seconds before actually starting to trigger Loot Callouts
		yield return new WaitForSeconds(INITIAL_LOOT_CALLOUT_WAIT);

		//Animate out reward groups
		if (_rewards.loot != null && _rewards.loot.Count > 0)
		{
			Vector3 startPos = new Vector3(0.0f, 0.0f, 0.0f);
			Vector3 exitPos = new Vector3(0.0f, 0.0f, 0.0f);

			//Fire off "special" loot rewards - go through all rewards and pop up each special one
			foreach (Reward rewardItem in _rewards.loot)
			{
				float waitTime = 0.2f;

				if (rewardItem.type == Reward.Type.crew || rewardItem.type == Reward.Type.ship || rewardItem.type == Reward.Type.Event)
				{
					SpecialRewardPopup.Get().ShowReward(rewardItem, startPos, exitPos, 1.0f);
					waitTime += 2.0f;
				}

				yield return new WaitForSeconds(waitTime);
			}
		}
	}

	private void AttachFeatureUnlock(ConfigFromServer.FeaturesUnlockConfig.GameFeature feature)
	{
		// Parenting can change the item's scale, so the local scale is reset to one afterwards.
		LevelRewardItem featureObj = Object.Instantiate<LevelRewardItem>(levelUpFeatureUnlockPrefab);
		featureObj.transform.SetParent(levelUpFeatureUnlockRoot);
		featureObj.transform.localScale = Vector3.one;
		if (featureObj != null)
		{
			featureObj.gameObject.SetActive(feature != null);
			if (featureObj != null)
			{
				featureObj.gameFeature = feature;
			}
		}
	}

	void ShowSuccessHeader()
	{
		// With a dispute present no success header or effects are shown at all.
		if (_dispute == null) {
			string successString = LanguageManager.instance.GetValue("Success");
			successTxt.text = successString;
			displayObjects.successHeader.SetActive(true);
			ShowSuccessEffects(true);
		}
	}

	void ShowMissionCompleteHeader()
	{
		// Shares the success header object with the plain success path but uses the
		// mission-complete title.
		successTxt.text = LanguageManager.instance.GetValue("RewardsTitleMissionComplete");
		displayObjects.successHeader.SetActive(true);
		ShowSuccessEffects(true);
	}

	void ShowCriticalSuccessHeader()
	{
		critSuccessTxt.text = LanguageManager.instance.GetValue("RewardsTitleCriticalSuccess");
		displayObjects.critSuccessGroup.SetActive(true);
		ShowCriticalSuccessEffects(true);
	}

	void ShowFailureHeader()
	{
		ShowFailEffects(true);
		displayObjects.failureHeader.SetActive(true);
	}

	void ShowLevelUpHeader()
	{
		// The level-up path reuses the success header and effects but shows the captain-level
		// title.
		displayObjects.successHeader.SetActive(true);
		ShowLevelUpEffects(true);
		successTxt.text = LanguageManager.Get("CaptainLevel");
		
	}

	void SetupXpAndCurrencyRewards()
	{
		// Typed as currency so the entry displays like the other currency rewards; AnimateLoot
		// fills in its quantity each run.
		_captainXp = new Reward();
		_captainXp.type = Reward.Type.currency;
		_captainXp.name = LanguageManager.instance.GetValue("CaptainXP");
		_captainXp.icon = new ImageRef("/currency/captain_xp_icon");
	}

	public static Builder Build()
	{
		return new Builder();
	}

	private void OnAdReset(VideoAds channel)
	{
		// Re-runs the double-rewards check when the ad channel's timer resets, so the button can
		// appear while the panel is already open.
		checkAdChannel();
	}

	//The builder interface to help build the panel
	public class Builder
	{
		private System.Action _onConfirm;
		private System.Action _onSecondaryConfirm;
		private Crew[] _crew;
		private Rewards _rewards;
		private Rewards _levelRewards;
		/// <summary>
		/// An empty narrative keeps the story block hidden.
		/// </summary>
		private string _narrativeText = string.Empty;
		private bool _success = true;
		private bool _levelUp = false;
		private bool _isShuttleMission = false;
		private Quest.QuestType _fromQuestType = Quest.QuestType.Invalid;
		private Dispute _dispute;
		private Pvp.Results _pvpResults;
		private ShipBattle.Stats.BattleStatistics _battleStats;
		private Quest.MasteryProgress _masteryProgress;
		private System.Action<Quest.MasteryLevel> _onPlayUnlocked;
		private Conflict.ConflictCompleteResponse _conflictProgress;
		private GameEvent.ExpeditionContent _expedition;

		private Timeline.ReplayableQuest _warpQuest;
		private Quest.MasteryLevel _warpMasteryLevel;
		/// <summary>
		/// Used only when a warp quest is set through ReWarp.
		/// </summary>
		private TimelineQuestItem.QuestState _warpQuestState = TimelineQuestItem.QuestState.locked;
		private System.Action _onWarpComplete;
		private int _questId = -1;
		private int _factor = -1;

		public Builder() {
		}

		public Builder Crew(Crew[] crew) {
			_crew = crew;
			return this;
		}

		public Builder Rewards(Rewards rewards) {
			_rewards = rewards;
			return this;
		}

		public Builder LevelRewards(Rewards levelRewards) {
			_levelRewards = levelRewards;
			return this;
		}

		public Builder NarrativeText(string text) {
			_narrativeText = text;
			return this;
		}

		public Builder Success(bool success) {
			_success = success;
			return this;
		}

		public Builder IsShuttle(bool isShuttle) {
			_isShuttleMission = isShuttle;
			return this;
		}

		public Builder FromQuestType(Quest.QuestType type) {
			_fromQuestType = type;
			return this;
		}

		public Builder Dispute (Dispute dispute) {
			_dispute = dispute;
			return this;
		}

		public Builder LevelUp(bool levelUp) {
			_levelUp = levelUp;
			return this;
		}
		
		public Builder PvpResults(Pvp.Results pvpResults) {
			_pvpResults = pvpResults;
			return this;
		}

		public Builder OnConfirm(System.Action onConfirm) {
			_onConfirm = onConfirm;
			return this;
		}
		
		public Builder OnSecondaryConfirm(System.Action onSecondaryConfirm) {
			_onSecondaryConfirm = onSecondaryConfirm;
			return this;
		}
		
		/// <summary>
		/// The data and its callback are set together because OnPlayUnlockedMastery needs both to
		/// start the unlocked level.
		/// </summary>
		public Builder MasteryProgress(Quest.MasteryProgress masteryProgress, System.Action<Quest.MasteryLevel> onPlayUnlocked) {
			_masteryProgress = masteryProgress;
			_onPlayUnlocked = onPlayUnlocked;
			return this;
		}
		
		public Builder ConflictProgress(Conflict.ConflictCompleteResponse conflictProgress) {
			_conflictProgress = conflictProgress;
			return this;
		}

		public Builder BattleStats(ShipBattle.Stats.BattleStatistics battleStats) {
			_battleStats = battleStats;
			return this;
		}

		public Builder ReWarp(Timeline.ReplayableQuest quest, Quest.MasteryLevel masteryLevel, TimelineQuestItem.QuestState state, System.Action onComplete) {
			_warpQuest = quest;
			_warpMasteryLevel = masteryLevel;
			_warpQuestState = state;
			_onWarpComplete = onComplete;
			return this;
		}

		public Builder Expedition(GameEvent.ExpeditionContent expedition)
		{
			_expedition = expedition;
			return this;
		}

		public Builder QuestId (int questId) {
			_questId = questId;
			return this;
		}

		public Builder Factor (int factor ) {
			_factor = factor;
			return this;
		}

		public void Show() {
			// Consumes the static flag before branching, so it affects only this one call.
			bool skipThisOne = skipNext;
			skipNext = false;
			if (skipThisOne == false)
			{
				UIMgr.Instance.EnsurePanel<RewardsPanel>(OpenPanel);
			}
			else
			{
				// The skip path repeats ShowLevelUpOrNext's logic without a panel instance, so a
				// pending level-up or the confirm callback still runs.
				if (Account.Instance.character.levelUpEventHappened)
				{
					LevelUpPanel.Build()
						.LevelRewards(_levelRewards)
						.OnConfirm(_onConfirm)
						.Show();
				}
				else if (_onConfirm != null)
				{
					_onConfirm.Invoke();
				}
			}
		}
		
		private void OpenPanel(RewardsPanel panel) {
			// These fields are set before SetupPanel because it reads _isShuttle for the header
			// choice and _onSecondaryConfirm for the secondary button's visibility.
			panel._onConfirm = _onConfirm;
			panel._isShuttle = _isShuttleMission;
			panel._onSecondaryConfirm = _onSecondaryConfirm;
			panel.SetupPanel(_crew, _rewards, _narrativeText, _success, _levelUp, _levelRewards, _pvpResults, _fromQuestType, _masteryProgress, _onPlayUnlocked, _conflictProgress, _dispute, _warpQuest, _warpMasteryLevel, _warpQuestState, _onWarpComplete, _battleStats, _expedition, _questId, _factor);
			panel.Open();
		}
	}
}
