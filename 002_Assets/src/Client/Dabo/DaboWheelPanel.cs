/*
 * Shows a wheel of prizes built from the character's dabo data and runs paid or ad-funded spins on
 * it. Populate fetches the wheel, reverses its drop list, features the first reversed drop as the
 * crew jackpot, puts up to four drops in the jackpot list and the rest in the rewards list. A spin
 * request ends in CompleteSpin, which stores the first loot item and starts a tween timeline; the
 * timeline pops the reward and finally calls FinalizeSpin to mark the newly claimed display. A
 * once-per-second timer shows the reset countdown and repopulates when it expires. `_dabo` must be
 * set by Populate's callback before SetSpinButton, ToggleAdButtons or UpdateTimer run.
 */
using System;
using System.Collections.Generic;
using System.Text;

using TalreRia;
using DG.Tweening;
using JalvoLio.Ads;

using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// DaboWheelPanel
/// </summary>
public class DaboWheelPanel : UIPanel
{
	public RectTransform jackpotListRoot;
	public RectTransform rewardsListRoot;
	public ItemDisplay jackpotRewardItem;
	public ItemDisplay otherRewardItem;

	public WebSprite bgSprite;
	public WebSprite leetaSprite;

	[Header("Feature Crew")]
	public WebSprite featureFullBody;
	public TextMeshProUGUI featureName;

	[Header("Item Reveal")]
	public CanvasGroup revealContainerGroup;
	public Image wheelBackgroundLight;
	public RectTransform wheelContainer;
	public CanvasGroup wheelContainerGroup;
	public RectTransform wheelSpinnerBase;
	public RectTransform wheelSpinnerBlueBase;
	public Image wheelSpinnerBlurImage;
	public AudioClip successSound;
	public AudioClip applauseSound;
	public ParticleSystem claimParticle;
	public string parentLayoutName;

	public BuyButton spinBtn;
	public Button refreshWithAdButton;
	public Button spinWithAdButton;
	public Button closeBtn;
	public Button backBtn;

	public Reward obtainedReward;
	public List<Reward> previewRewards;

	public string purchaseSymbol;
	public Cost purchaseCost;
	public AudioClip[] uiSounds;
	public AudioSource daboSounds;
	public TopHudBar topHudBar;
	public TextMeshProUGUI refreshTimeLabel;
	public CanvasGroup spinAgainGroup;
	public CanvasGroup spinsExhaustedGroup;
	public Button expediteAnimationBtn;

	[HideInInspector]
	public override UIMgr.LayerNames Layer { get { return UIMgr.LayerNames.Store; } }

	[HideInInspector]
	public Action onContinue;

	// What is the maximum size of the jackpot list, before defaulting to only
	// treasure chests.
	private static readonly int JACKPOT_LIMIT = 4;
	/// <summary>
	/// Null until Populate's fetch callback runs; the spin button, the ad buttons and the timer all
	/// read it.
	/// </summary>
	private DaboWheel _dabo;
	/// <summary>
	/// Set when a paid spin is confirmed and cleared in FinalizeSpin; while true, UpdateTimer will
	/// not repopulate under a running reveal.
	/// </summary>
	private bool _spinInProgress;
	/// <summary>
	/// Kept so ExpediteAnimation can kill the reveal timeline.
	/// </summary>
	private DG.Tweening.Sequence _daboRevealSequence;

	// Raw, unwrapped reward from response (e.g. multiple quantity)
	private Reward _rawReward;
	/// <summary>
	/// Holds every display Populate creates, jackpot list first and then rewards list; Reset
	/// empties it together with the two list roots.
	/// </summary>
	private List<ItemDisplay> _rewardDisplays = new List<ItemDisplay>();

	private AudioSource source;
	private AudioSource applauseSource;
	private AudioSource winSource;

	protected override void OnEnter()
	{
		base.OnEnter();

		UIMgr.Instance.ClosePanel<StoreFront>();

		topHudBar.Open();
		
		backBtn.onClick.AddListener(ExitToPortal);

		// Needs at least two AudioSource components on this object: the first plays the win sound
		// and the second the applause, and fewer throws an index error.
		AudioSource[] sources = GetComponents<AudioSource>();
		winSource = sources[0];
		applauseSource = sources[1];

		bgSprite.ImageRef = new ImageRef("dabo/quarks_bar");
		leetaSprite.ImageRef = new ImageRef("crew_full_body/cm_leetadabo_full");

		// Paired with the unsubscribe in OnExit so a closed panel gets no ad-timer events.
		VideoAds.stt_rewarded_dabo.TimerReset += OnAdTimeReset;

		Populate();
	}

	protected override void OnExit()
	{
		Reset();
		backBtn.onClick.RemoveAllListeners();

		VideoAds.stt_rewarded_dabo.TimerReset -= OnAdTimeReset;

		// Populate subscribes without a check, so unsubscribing is guarded only by whether the
		// notification singleton still exists.
		if (TalreRia.Notification.exists)
		{
			TalreRia.Notification.instance.EverySecond -= UpdateTimer;
		}

		bgSprite.ImageRef = null;
		leetaSprite.ImageRef = null;
		base.OnExit();
		topHudBar.Close();
	}

	public void Start()
	{
		//Add listeners
		closeBtn.onClick.AddListener(Close);
		spinBtn.button.onClick.AddListener(OnSpin);
		refreshWithAdButton.onClick.AddListener(OnRefreshWithAd);
		spinWithAdButton.onClick.AddListener(OnFreeSpinWithAd);
		expediteAnimationBtn.onClick.AddListener(ExpediteAnimation);
	}

	public void ExitToPortal()
	{
		UIMgr.Instance.ClosePanel<DaboWheelPanel>();
		UIMgr.Instance.GotoPanel(typeof(StoreFront));
	}

	private void SetSpinButton(bool animate = false)
	{
		string title = LanguageManager.Get("DaboSpin");

		// A null next-spin cost means no spins are left: the button is disabled and the
		// "exhausted" group replaces the "spin again" group.
		bool enabled = _dabo.nextSpinCost != null;

		if (enabled)
		{
			spinBtn.Set(title, _dabo.nextSpinCost);
		}

		spinBtn.button.interactable = enabled;

		if (animate)
		{
			spinAgainGroup.DOVisible(enabled);
			spinsExhaustedGroup.DOVisible(!enabled);
		}
		else
		{
			spinAgainGroup.SetVisible(enabled);
			spinsExhaustedGroup.SetVisible(!enabled);
		}
	}

	private void Populate(bool forceRefresh = false)
	{
		// Clearing first keeps a refresh from stacking a second set of displays on the old ones.
		Reset();

		Account.Instance.character.FindOrFetchDabo(dabo =>
		{
			_dabo = dabo;
			// Copying before Reverse leaves the dabo's own drop order untouched; an empty drop
			// list makes `drops[0]` throw.
			List<DaboWheel.Drop> drops = new List<DaboWheel.Drop>(_dabo.drops);
			drops.Reverse();

			SetCrewJackpot(drops[0].reward);

			// With 6 drops, the jackpot list gets reversed indices 0–3 and the rewards list gets
			// 4–5. With 3 drops, all three are jackpots and the rewards list stays empty.
			List<DaboWheel.Drop> jackpots = drops.GetRange(0, Math.Min(JACKPOT_LIMIT, drops.Count));

			foreach (DaboWheel.Drop drop in jackpots)
			{
				SetItemDisplay(jackpotListRoot, jackpotRewardItem, drop.reward);
			}

			if (jackpots.Count != drops.Count)
			{
				List<DaboWheel.Drop> rewards = drops.GetRange(jackpots.Count, drops.Count - jackpots.Count);
				foreach (DaboWheel.Drop drop in rewards)
				{
					SetItemDisplay(rewardsListRoot, otherRewardItem, drop.reward);
				}
			}

			foreach (ItemDisplay reward in _rewardDisplays)
			{
				if (reward.claimed)
				{
					reward.itemCanvas.alpha = 0.3f;
				}
				else
				{
					reward.itemCanvas.alpha = 1f;
				}
			}

			SetSpinButton();
			ToggleAdButtons();

			// Removing before adding leaves exactly one subscription however often Populate runs.
			Notification.instance.EverySecond -= UpdateTimer;
			Notification.instance.EverySecond += UpdateTimer;
		}, forceRefresh);
	}

	private void Reset()
	{
		jackpotListRoot.ClearChildren();
		rewardsListRoot.ClearChildren();

		_rewardDisplays.Clear();
		_rawReward = null;
	}

	private void SetCrewJackpot(Reward crewJackpot)
	{
		featureName.text = crewJackpot.name;
		featureFullBody.ImageRef = crewJackpot.fullBody;
	}

	private void SetItemDisplay(RectTransform root, ItemDisplay prefab, Reward reward)
	{
		ItemDisplay itemDisplay = Instantiate(prefab);
		itemDisplay.transform.SetParent(root, false);
		itemDisplay.Set(reward, true);
		itemDisplay.EnableBadge(reward);

		itemDisplay.gameObject.SetActive(true);
		_rewardDisplays.Add(itemDisplay);
	}

	private void UpdateTimer()
	{
		refreshTimeLabel.text = LanguageManager.Get("DaboRefreshTime", _dabo.secondsToReset.FormatSecondsFromNow());

		// On expiry the spin button is disabled on every tick. If a spin is animating, the timer
		// keeps running and repopulates on the first tick after `_spinInProgress` clears.
		if (_dabo.secondsToReset.IsComplete)
		{
			// If the time has expired, kill the timer and refresh the page
			spinBtn.button.interactable = false;

			if (!_spinInProgress)
			{
				// Unsubscribed before Populate, which re-adds the handler once the new data
				// arrives.
				Notification.instance.EverySecond -= UpdateTimer;
				Populate();
			}
		}
	}

	private void RevealItem()
	{
		revealContainerGroup.interactable = true;
		revealContainerGroup.blocksRaycasts = true;

		// Leeta is shown only when the won reward is a crew member.
		leetaSprite.gameObject.SetActive(_rawReward.type == Reward.Type.crew);

		// Add announcement sequence
		_daboRevealSequence = DG.Tweening.DOTween.Sequence();

		// Zero-length fades hide the wheel, blur and light at once, so the timeline always starts
		// from a blank state.
		var ready = DG.Tweening.DOTween.Sequence()
			.Join(wheelContainerGroup.DOFade(0, 0))
			.Join(wheelSpinnerBlurImage.DOFade(0, 0))
			.Join(wheelBackgroundLight.DOFade(0, 0));

		Sequence revealSettle = DG.Tweening.DOTween.Sequence();
		revealSettle.Append(revealContainerGroup.DOFade(1, 0.25f))
			.Join(wheelContainerGroup.DOFade(1, 0.25f))
			.Append(wheelContainer.DOLocalMoveX(0, 0.4f))
			.SetEase(Ease.InOutSine)
			.Join(applauseSource.DOFade(0f, 0f))
			.Join(leetaSprite.GetComponent<CanvasGroup>().DOFade(1, 0.2f))
			.OnComplete(PlayApplauseRamp);

		Sequence wheelSpin = DG.Tweening.DOTween.Sequence();
		// -360 × 6 = -2160 degrees, six full clockwise turns in one second. FastBeyond360 makes
		// the wheel actually turn past 360 degrees instead of taking the shortest path to the
		// target angle.
		wheelSpin.Append(wheelSpinnerBase.DORotate(new Vector3(0, 0, -360 * 6), 1, RotateMode.FastBeyond360)
			.SetEase(Ease.InCubic))
			.Join(wheelContainerGroup.transform.DOScale(new Vector3(1.2f, 1.2f, 1f), 0.4f))
			.Join(applauseSource.DOFade(0.5f, 1f));

		Sequence startBg = DG.Tweening.DOTween.Sequence();
		startBg.PrependInterval(0.2f)
			.Append(wheelSpinnerBlurImage.DOFade(1f, 1f))
			.Join(wheelBackgroundLight.DOFade(1, 1f))
			.OnComplete(PlaySuccess);

		Sequence endBg = DG.Tweening.DOTween.Sequence();
		endBg.Append(wheelContainerGroup.DOFade(0.2f, 0.2f))
			.Join(wheelBackgroundLight.DOFade(0, 0f))
			.Join(wheelContainerGroup.transform.DOScale(new Vector3(1, 1, 1), 0.4f))
			.OnComplete(popReward);

		Sequence end = DG.Tweening.DOTween.Sequence();
		// Waits one second with the reward popup up, then hides the reveal container, slides the
		// wheel out to x = 730 and fades the applause over two seconds.
		end.PrependInterval(1)
			.Append(revealContainerGroup.DOVisible(false, 0.5f))
			.Join(wheelContainer.DOLocalMoveX(730, 0.4f))
			.SetEase(Ease.InOutSine)
			.Join(wheelContainerGroup.DOFade(0, 0.5f))
			.Join(wheelSpinnerBlurImage.DOFade(0, 0f))
			.Join(leetaSprite.GetComponent<CanvasGroup>().DOFade(0, 0.2f))
			.Join(applauseSource.DOFade(0, 2f));

		// Timeline order: ready, then settle, then spin with the background fade-in running beside
		// it, then endBg (which opens the reward popup), then end, then FinalizeSpin.
		_daboRevealSequence.Append(ready)
			.Append(revealSettle)
			.Append(wheelSpin)
			.Join(startBg)//fade in bg
			.Append(endBg)//fade out bg
			.Append(end)//fade away
			.OnComplete(FinalizeSpin);
	}

	private Tweener FindClaimedRewardAndAnimateLabel()
	{
		foreach (ItemDisplay reward in _rewardDisplays)
		{
			// A display whose own claimed flag no longer matches its source reward's flag is taken
			// as the one just won. Only the first such display gets the particle and the label,
			// and the method returns null if none is found.
			if (reward.claimed != ((Reward) (reward.source)).claimed)
			{
				Instantiate(claimParticle, reward.gameObject.transform.position, Quaternion.identity);
				reward.itemCanvas.alpha = 0.3f;

				// Animate the "Claimed!" label
				return reward.AnimateClaimed();
			}
		}

		return null;
	}

	private void PlaySuccess()
	{
		winSource.Play();
	}

	private void PlayApplauseRamp()
	{
		applauseSource.Play();
	}

	private void PlayClaimParticle()
	{
	}

	private void OnSpin()
	{
		// The purchase popup confirms the cost; only on its completion is the UI locked and the
		// spin sent, and the standard error handler unlocks the UI on failure.
		PurchasePopupPanel.Build().Cost(_dabo.nextSpinCost).DisableChronitonTimerText().OnCompletion(() =>
		{
			_spinInProgress = true;
			UIMgr.Instance.IsUILocked = true;

			DaboMessages.Spin(CompleteSpin, ErrorPanel.DoStandardErrorUnlockUI);
		}).Show();
	}

	private void OnRefreshWithAd()
	{
		TalreRia.CustomEvent adEvent = new TalreRia.CustomEvent("View");
		adEvent.Category("Ads").Subcategory("Dabo Wheel Refresh");
		adEvent.Send();

		// On success the wheel is refetched with a forced refresh. The telemetry value joins the
		// drop symbols with commas, e.g. "drops: a, b, c".
		AdContext.Default.ShowAd(VideoAds.stt_rewarded_dabo, complete => {
			if (complete)
			{
				Populate(true);

				// Build drops list for telemetry event
				StringBuilder dropsString = new StringBuilder();
				bool first = true;

				foreach (DaboWheel.Drop drop in _dabo.drops)
				{
					if (first)
					{
						first = false;
					}
					else
					{
						dropsString.Append(", ");
					}

					string dropString = string.Format("{0}", drop.reward.symbol);
					dropsString.Append(dropString);
				}

				string eventValue = string.Format("drops: {0}", dropsString.ToString());

				TalreRia.CustomEvent completeEvent = new TalreRia.CustomEvent("Complete");
				completeEvent.Category("Ads").Subcategory("Dabo Wheel Refresh");
				completeEvent.Value(eventValue);
				completeEvent.Send();

				ToggleAdButtons();
			}
			else
			{
				TalreRia.CustomEvent failedEvent = new TalreRia.CustomEvent("Failed");
				failedEvent.Category("Ads").Subcategory("Dabo Wheel Refresh");
				failedEvent.Send();
			}
		});
	}

	private void OnFreeSpinWithAd()
	{
		AdContext.Default.ShowAd(VideoAds.stt_rewarded_dabo, complete => {
			TalreRia.CustomEvent viewEvent = new TalreRia.CustomEvent("View");
			viewEvent.Category("Ads").Subcategory("Dabo Wheel Spin");
			viewEvent.Send();
			
			if (complete)
			{
				UIMgr.Instance.IsUILocked = true;
				// The completion event is built after CompleteSpin, so `_rawReward` already holds
				// this spin's loot.
				DaboMessages.Spin(response => {
					CompleteSpin(response);

					string reward = string.Format("symbol: {0}, quantity: {1}", _rawReward.symbol, _rawReward.quantity.ToString());

					TalreRia.CustomEvent completeEvent = new TalreRia.CustomEvent("Complete");
					completeEvent.Category("Ads").Subcategory("Dabo Wheel Spin");
					completeEvent.Value(reward);
					completeEvent.Send();
				}, ErrorPanel.DoStandardErrorUnlockUI, true);
				
				ToggleAdButtons();
			}
			else
			{
				TalreRia.CustomEvent failedEvent = new TalreRia.CustomEvent("Failed");
				failedEvent.Category("Ads").Subcategory("Dabo Wheel Spin");
				failedEvent.Send();
			}
		});
	}

	private void CompleteSpin(NetMsg.Response response)
	{
		// The UI is unlocked before the reveal starts; the skip button must stay usable during the
		// animation.
		UIMgr.Instance.IsUILocked = false;

		Rewards.EphemeralResponse ephemeralResponse = new Rewards.EphemeralResponse();
		response.DeserializeInto(ephemeralResponse);

		// Only the first loot entry is shown; an empty loot list throws here.
		_rawReward = ephemeralResponse.rewards.loot[0];

		SetSpinButton();

		RevealItem();
		ToggleAdButtons();
	}

	private void popReward()
	{
		// The scale and position arguments are Vector3.one / 2, i.e. (0.5, 0.5, 0.5).
		SpecialRewardPopup.Get().ShowReward(_rawReward, Vector3.one / 2, Vector3.one / 2, 1);
	}

	private void FinalizeSpin()
	{
		_spinInProgress = false;

		FindClaimedRewardAndAnimateLabel();
	}

	/// <summary>
	/// Event that fires when the player taps the animation skip button.
	/// </summary>
	private void ExpediteAnimation()
	{
		// If the Dabo reveal sequence is defined, kill the sequence
		if (_daboRevealSequence != null)
		{
			// Killing with complete set to true jumps the timeline to its end and still fires
			// OnComplete, so FinalizeSpin runs and the claimed label appears.
			DG.Tweening.TweenExtensions.Kill(_daboRevealSequence, true);
		}
	}

	private void OnAdTimeReset(VideoAds channel)
	{
		ToggleAdButtons();
	}

	private void ToggleAdButtons()
	{
		// Both ad buttons appear only when an ad could be reserved and a paid spin is still
		// available.
		bool adsReady = AdContext.Default.CouldReserve(VideoAds.stt_rewarded_dabo);
		bool spinAvailable = _dabo.nextSpinCost != null;
		refreshWithAdButton.gameObject.SetActive(adsReady && spinAvailable);
		spinWithAdButton.gameObject.SetActive(adsReady && spinAvailable);
	}
}
