/*
 * Shows rewards after an event conflict or a skirmish battle, and in the middle of a skirmish lets
 * the player choose between claiming loot and repairing the ship hull. The static Open and
 * OpenForSkirmish methods set the panel's state inside the EnsurePanel callback before calling
 * Open. OnEnter then fills the reward list, starts the special-reward coroutine and, for
 * skirmishes, plays the queued reward popups one after another. SkirmishReward picks the fail,
 * final-win or end-of-battle layout and sets _resumer to the panel that opens after closing. The
 * choice buttons lock the UI and send a server request; the responses unlock it, refresh the
 * reroll button and play an animation that finally enables the close button.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using TMPro;

using DG.Tweening;
using TalreRia;

public class EventRewardsPanel : UIPanel
{
	/// <summary>
	/// Id given to the hull-text punch sequence in AnimateHeal, so resetAnimations can kill it by
	/// id through DOTween.Kill.
	/// </summary>
	private const string _scaleSequence = "ScaleSeqID";

	public override UIMgr.LayerNames Layer { get { return UIMgr.LayerNames.Fullscreen; } }

	public Button closeBtn;

	public RewardScrollView rewardItems;

	/// <summary>
	/// Rewards shown in rewardItems and scanned by AnimateSpecialRewards; both Open methods set
	/// this field and OnExit clears it.
	/// </summary>
	private Reward[] _rewards;
	/// <summary>
	/// Runs after the panel closes in OnClose; SkirmishReward points it at the dashboard or the
	/// next-battle panel, and OnServerError clears it.
	/// </summary>
	private Action _resumer;

	[SerializeField] GameObject _chooseOptionGroup;
	[SerializeField] GameObject _contentGroup;

	[SerializeField] GameObject _shipBattleGroup;
	[SerializeField] WebSprite _shipIcon;
	[SerializeField] GameObject _damageMeh;
	[SerializeField] GameObject _damageBad;
	[SerializeField] GameObject _damageCritical;
	[SerializeField] GameObject _damageFubar;
	[SerializeField] GameObject _damageHeal;

	[SerializeField] Button _chooseShipButton;
	[SerializeField] Button _chooseRewardButton;
	[SerializeField] GameObject  _shipSelectedOutline;
	[SerializeField] GameObject _rewardSelectedOutline;
	[SerializeField] GameObject _rewardClaimedParticle;

	[SerializeField] BuyButton _rerollButton;
	[SerializeField] RewardScrollView _bonusRewardItems;
	[SerializeField] TextMeshProUGUI _hullCurrentText;
	[SerializeField] TextMeshProUGUI _hullMaxText;
	[SerializeField] TextMeshProUGUI _shipBattleText;
	[SerializeField] Slider _hullProgressbar;
	[SerializeField] Slider _hullRepairedProgressbar;
	[SerializeField] TextMeshProUGUI _headerText;
	[SerializeField] TextMeshProUGUI _contentHeaderText;

	[SerializeField] TopHudBar _currencyBar;

	[SerializeField] Toggle rerollInfoButton;
	[SerializeField] TextMeshProUGUI rerollInfoText;

	public GameObject _orText;
	public GameObject _repairShipGroup;
 
	/// <summary>
	/// Set to _SuccessAnim or _FailAnim when a skirmish end state is shown, so resetAnimations can
	/// stop whichever one is playing.
	/// </summary>
	private Animation _anim;
	/// <summary>
	/// AnimateHeal moves the hull bar and text from _currentHull to _repairedHull; _hullMax is the
	/// maximum of both sliders.
	/// </summary>
	private float _repairedHull = 0f;
	private float _currentHull = 0f;
	private float _hullMax = 0f;
	private Sequence scaleSequence;
	/// <summary>
	/// True only after OpenForSkirmish; when no reward queue is left, OnEnter uses it to pick the
	/// skirmish header text.
	/// </summary>
	private bool _isSkirmish = false;

	private GameEvent CurrentEvent { get; set; }
	private bool IsBattleSuccess { get; set; }

    [SerializeField]
    [Header("Skirmish Success State")]
	private GameObject _SkirmishCompleteSuccessContainer;
    [SerializeField]
    private Animation _SuccessAnim;

    [SerializeField]
    [Header("Skirmish Fail State")]
	private GameObject _SkirmishCompleteFailContainer;
    [SerializeField]
    private Animation _FailAnim;

	/// <summary>
	/// Queue for ShowSkirmishReward, holding the same list object passed to OpenForSkirmish, so
	/// entries are removed from the caller's list as popups play; null means nothing is queued.
	/// </summary>
	private List<Reward> _skirmishRewards;

	/// <summary>
	/// Prepares the panel for a plain reward list; fromSeason only changes the header key, and the
	/// skirmish fields are reset so state left by an earlier OpenForSkirmish does not steer
	/// OnEnter.
	/// </summary>
	public static void Open(Reward[] rewards, Action resumer, bool fromSeason = false)
	{
		UIMgr.Instance.EnsurePanel<EventRewardsPanel>((EventRewardsPanel panel) => {
			panel._rewards = rewards;
			panel._skirmishRewards = null;
			panel._isSkirmish = false;
			panel._resumer = resumer;

			panel._chooseOptionGroup.SetActive(false);
			panel._shipBattleGroup.SetActive(false);
			panel._SkirmishCompleteSuccessContainer.SetActive(false);
			panel._SkirmishCompleteFailContainer.SetActive(false);
			panel._contentGroup.SetActive(true);

			panel._headerText.text = LanguageManager.Get(fromSeason ? "SeasonsRewardsClaimed" : "RewardsTitleConflictWin");
			panel.closeBtn.interactable = true;

			panel._currencyBar.Close();

			panel.Open();
		});
	}

	/// <summary>
	/// If HasPhaseChanged reports true, sends an analytics event, shows the phase-complete error
	/// and returns without opening the panel.
	/// </summary>
	public static void OpenForSkirmish(bool isSuccess, List<Reward> rewards)
	{
		if (EventRewardsPanel.HasPhaseChanged())
		{
			new TalreRia.CustomEvent("rewards_panel_error").Category("skirmish").Subcategory("phase_change_error").Value("open").Send();
			string headerText = LanguageManager.instance.GetValue("EventPhaseComplete");
			string contentText = LanguageManager.instance.GetValue("EventPhaseCompleteMessage");
			ErrorPanel.DoStandardError(headerText, contentText, null, null);
			return;
		}

		// The array feeds the reward view, while the list is kept as the popup queue; null rewards
		// stay null for both.
		Reward[] arrayRewards = null;
		if (rewards != null) {
			arrayRewards = rewards.ToArray();
		}

		// SkirmishReward runs before Open so that the layout and _resumer are already set when
		// OnEnter runs.
		UIMgr.Instance.EnsurePanel<EventRewardsPanel>((EventRewardsPanel panel) => {
			panel.CurrentEvent = Account.Instance.character.GetCurrentEvent();
			panel.IsBattleSuccess = isSuccess;
			panel._skirmishRewards = rewards;
			panel._isSkirmish = true;
			panel._rewards = arrayRewards;

			panel._currencyBar.Close();

			panel.SkirmishReward();
			panel.Open();
		});
	}

	/// <summary>
	/// Returns true when there is no current event, it has ended, it is not in its skirmish phase,
	/// or its progress is "available" or "battling"; any other progress value counts as unchanged.
	/// Every skirmish action checks it first.
	/// </summary>
	public static bool HasPhaseChanged()
	{
		GameEvent currentEvent = Account.Instance.character.GetCurrentEvent();
	
		if (currentEvent == null || currentEvent.HasEnded() || !currentEvent.IsSkirmishPhase)
			return true;

		// The cast relies on IsSkirmishPhase having been true above.
		GameEvent.SkirmishEventContent skirmishContent = (GameEvent.SkirmishEventContent)currentEvent.content;
		if (skirmishContent.currentProgress == "available" || skirmishContent.currentProgress == "battling")
			return true;

		return false;
	}

	/// <summary>
	/// The listener is removed before it is added so OnClose stays registered once; the skirmish
	/// end-state methods do the same remove-then-add.
	/// </summary>
	void Start()
	{
		resetAnimations();

		closeBtn.onClick.RemoveListener(OnClose);
		closeBtn.onClick.AddListener(OnClose);

		_chooseOptionGroup.SetActive(false);
		_shipBattleGroup.SetActive(false);
		_SkirmishCompleteSuccessContainer.SetActive(false);
		_SkirmishCompleteFailContainer.SetActive(false);
		_contentGroup.SetActive(true);

		closeBtn.interactable = true;
	}

	/// <summary>
	/// When a reward queue exists, the content header keeps the text set earlier by SkirmishReward,
	/// and ShowSkirmishReward only starts the popups.
	/// </summary>
	protected override void OnEnter()
	{
		rewardItems.Set(_rewards);
		StartCoroutine(AnimateSpecialRewards());

		if (_skirmishRewards != null)
			ShowSkirmishReward();
		else if (_isSkirmish)
			_contentHeaderText.text = LanguageManager.Get("SkirmishYourEventRwards");
		else
			_contentHeaderText.text = LanguageManager.Get("YourEventRwards");

		// The reroll listener is added on each enter and all of its listeners are removed in
		// OnExit, so each opening has exactly one registration.
		if (_rerollButton != null)
		{
			_rerollButton.button.onClick.AddListener(RerollLoot);
		}
	}

	protected override void OnExit()
	{
		_rewards = null;
		_resumer = null;

		if (_rerollButton != null)
		{
			_rerollButton.button.onClick.RemoveAllListeners();
		}

		if (_bonusRewardItems != null)
		{
			_bonusRewardItems.Reset();
		}

		// Clears and hides the reroll info so the next opening starts with it hidden until a claim
		// response sets it.
		ResetInfoText();
		_currencyBar.Close();
	}

	private void OnClose()
	{
		// Copied to a local first because OnExit sets _resumer to null, while the callback must
		// still run after Close.
		Action resume = _resumer;

		resetAnimations();

		_chooseOptionGroup.SetActive(false);
		_shipBattleGroup.SetActive(false);
		_SkirmishCompleteSuccessContainer.SetActive(false);
		_SkirmishCompleteFailContainer.SetActive(false);
		closeBtn.interactable = true;
		_rerollButton.gameObject.SetActive(false);

		Close();

		if (resume != null)
			resume();
	}

	/// <summary>
	/// Hides every damage, outline and particle marker, stops the current end-state animation,
	/// restores the hull text scale the punch tween may have changed, and kills that tween
	/// sequence.
	/// </summary>
	private void resetAnimations()
	{
		_damageFubar.SetActive(false);
		_damageCritical.SetActive(false);
		_damageBad.SetActive(false);
		_damageMeh.SetActive(false);
		_damageHeal.SetActive(false);

		_rewardSelectedOutline.SetActive(false);
		_shipSelectedOutline.SetActive(false);
		_rewardClaimedParticle.SetActive(false);
		if (_anim != null) 
			_anim.Stop();

		_hullCurrentText.GetComponent<RectTransform>().localScale = new Vector3(1f, 1f, 1f);

		DOTween.Kill(_scaleSequence);
		DOTween.ClearCachedTweens();
	}

	/// <summary>
	/// After one second, walks _rewards: each item waits 0.2 s, and crew or ship items also show a
	/// SpecialRewardPopup and wait 2 s more. For gold, ship, crew the waits are 0.2, 2.2 and 2.2 s.
	/// </summary>
	IEnumerator AnimateSpecialRewards()
	{
		yield return new WaitForSeconds(1f);

		// Checked after the wait because OnExit may have cleared _rewards in the meantime.
		if (_rewards != null)
		{
			Vector3 startPos = Vector3.zero;
			Vector3 exitPos = Vector3.zero;

			foreach (Reward reward in _rewards) 
			{
				float waitTime = 0.2f;
				if (reward.type == Reward.Type.crew || reward.type == Reward.Type.ship)
				{
					SpecialRewardPopup.Get().ShowReward(reward, startPos, exitPos, 1f);
					waitTime += 2f;
				}

				yield return new WaitForSeconds(waitTime);
			}
		}
	}

	/// <summary>
	/// A loss shows the fail screen and then returns to the dashboard; a win with progress
	/// "complete" shows the success screen and then the dashboard; any other win shows the choice
	/// screen and then the next battle's start panel.
	/// </summary>
	void SkirmishReward()
	{
		if(!IsBattleSuccess) 
		{
			_headerText.text = LanguageManager.Get("SkirmishBattleLose");
			SkirmishFailRewards();
			_resumer = OpenStartSkirmishPanel;
		}
		else
		{
			_headerText.text = LanguageManager.Get("SkirmishBattleWin");
			GameEvent gameEvent = Account.Instance.character.GetCurrentEvent();
			GameEvent.SkirmishEventContent content = (GameEvent.SkirmishEventContent)gameEvent.content;

			// Battle counter as battleIndex over the opponent count at the current difficulty, for
			// example "2/5".
			_shipBattleText.text = content.battleIndex + "/" + content.Opponents[content.currentDifficulty].Count;

			if (content.currentProgress == "complete") 
			{
				SkirmishSuccessRewards();
				_resumer = OpenStartSkirmishPanel;
			}
			else
			{
				SkirmishEndOfBattleRewards(content);
				_resumer = NextSkirmishBattlePanel;
			}
		}
	}

	/// <summary>
	/// Choice layout: the close button stays disabled until AnimateReward or AnimateHeal calls
	/// ToggleCloseButtonOn after a choice.
	/// </summary>
	public void SkirmishEndOfBattleRewards(GameEvent.SkirmishEventContent content)
	{
		_currentHull = content.hull;
		// Expected hull after a repair, shown ahead of the current value on the second bar;
		// RepairHullResponse later replaces it with the server's hull.
		_repairedHull = _currentHull + content.expHullRepair;
		_hullMax = content.maxHull;
		// The ratio picks one damage marker: hull 60 of max 100 gives 0.6 and shows _damageBad,
		// and hull 20 gives 0.2 and shows _damageFubar.
		float currentHullPercentage = (float)content.hull / (float)content.maxHull;
		_rerollButton.gameObject.SetActive(false);

		_contentGroup.SetActive(false);
		_shipBattleGroup.SetActive(true);
		_chooseOptionGroup.SetActive(true);
		closeBtn.interactable = false;

		_SkirmishCompleteSuccessContainer.SetActive(false);
		_SkirmishCompleteFailContainer.SetActive(false);

		_hullCurrentText.text = ("" + (int)_currentHull);
		_hullMaxText.text = ("" + (int)_hullMax);
		_hullProgressbar.maxValue = _hullMax;
		_hullProgressbar.value = _currentHull;
		_hullRepairedProgressbar.maxValue = _hullMax;
		_hullRepairedProgressbar.value = _repairedHull;
		_shipIcon.ImageRef = content.Ship.icon;

		if (currentHullPercentage < 1 && currentHullPercentage > .75)
		{
			_damageMeh.SetActive(true);
		}
		else if(currentHullPercentage < .75 && currentHullPercentage > .5)
		{
			_damageBad.SetActive(true);
		}
		else if(currentHullPercentage < .50 && currentHullPercentage > .25)
		{
			_damageCritical.SetActive(true);
		}
		else if (currentHullPercentage < .25)
		{
			_damageFubar.SetActive(true);
		}

		// Listeners are cleared before being added again because this method runs for each won
		// battle on the same buttons.
		_chooseShipButton.onClick.RemoveAllListeners();
		// Repair is offered only on a damaged hull; at full hull the repair group and "or" text
		// hide, leaving only the reward choice.
		if(_currentHull < _hullMax) 
		{
			_orText.SetActive(true);
			_repairShipGroup.SetActive(true);
			_chooseShipButton.gameObject.SetActive(true);
			_chooseShipButton.onClick.AddListener(OnRepairShipSelected);
		} 
		else 
		{
			_chooseShipButton.gameObject.SetActive(false);
			_orText.SetActive(false);
			_repairShipGroup.SetActive(false);
		}

		_contentHeaderText.text = LanguageManager.Get("SkirmishChoseReward");

 		_chooseRewardButton.gameObject.SetActive(true);
		_chooseRewardButton.onClick.RemoveAllListeners();
		_chooseRewardButton.onClick.AddListener(OnRewardSelected);
        closeBtn.interactable = false;

		_currencyBar.Close();
		_currencyBar.Open(true);
	}

	/// <summary>
	/// Final-win screen; Sample applies the RewardFlare state at once instead of waiting for the
	/// next animation update.
	/// </summary>
	public void SkirmishSuccessRewards()
	{
        _contentGroup.SetActive(true);
		closeBtn.interactable = true;

		_anim = _SuccessAnim;
		_SkirmishCompleteFailContainer.SetActive(false);
		_SkirmishCompleteSuccessContainer.SetActive(true);

		_contentHeaderText.text = LanguageManager.Get("SkirmishYourEventRwards");

        closeBtn.onClick.RemoveListener(OnClose);
        closeBtn.onClick.AddListener(OnClose);
		_anim.Play("RewardFlare");
		_anim.Sample();
	}

	/// <summary>
	/// Fail screen: FailureFlare plays once and FailureFlareLoop is queued to follow it.
	/// </summary>
	public void SkirmishFailRewards()
	{
        _contentGroup.SetActive(true);
		_anim = _FailAnim;
		closeBtn.interactable = true;

		_SkirmishCompleteSuccessContainer.SetActive(false);
		_SkirmishCompleteFailContainer.SetActive(true);

		_contentHeaderText.text = LanguageManager.Get("SkirmishYourEventRwards");

		closeBtn.onClick.RemoveListener(OnClose);
		closeBtn.onClick.AddListener(OnClose);
		_anim.Play("FailureFlare");
		_anim.PlayQueued("FailureFlareLoop");
	}

	/// <summary>
	/// Proceeds only while the event runs and the phase is unchanged; the reroll request is sent
	/// only when the premium purchase of rerollCost completes. Otherwise it shows the
	/// phase-complete error and closes.
	/// </summary>
	void RerollLoot()
	{
		GameEvent gameEvent = Account.Instance.character.GetCurrentEvent();
		
		if (gameEvent.IsRunning() && !EventRewardsPanel.HasPhaseChanged())
		{
			GameEvent.SkirmishEventContent content = gameEvent.SkirmishContent;
			Cost cost = new Cost(content.rerollCost, Currency.PremiumPurchasable);
			PurchasePopupPanel.Build().Cost(cost).OnCompletion(() => {
				DoRerollLoot();
			}).Show();
		}	
		else
		{
			new TalreRia.CustomEvent("rewards_panel_error").Category("skirmish").Subcategory("phase_change_error").Value("reroll_loot").Send();
			string headerText = LanguageManager.instance.GetValue("EventPhaseComplete");
			string contentText = LanguageManager.instance.GetValue("EventPhaseCompleteMessage");
			ErrorPanel.DoStandardError(headerText, contentText, null, null);
			Close();
		}

	}
	
	/// <summary>
	/// The UI stays locked until a response; a reroll result goes through ClaimLootResponse like a
	/// claim, so the bonus list and reroll button refresh.
	/// </summary>
	void DoRerollLoot()
	{
		GameEvent gameEvent = Account.Instance.character.GetCurrentEvent();
		UIMgr.Instance.IsUILocked = true;
		EventMessages.SkirmishRerollLoot(gameEvent.instance_id, gameEvent.opened_phase, ClaimLootResponse, OnServerError);
	}

	/// <summary>
	/// Shows the info toggle and text only when the event supplies non-empty reroll info; without a
	/// toggle or skirmish content, nothing changes.
	/// </summary>
	private void SetRerollInfoText()
	{
		if (rerollInfoButton != null)
		{
			GameEvent gameEvent = Account.Instance.character.GetCurrentEvent();

			if (gameEvent == null || gameEvent.SkirmishContent == null)
			{
				return;
			}

			string info = gameEvent.SkirmishContent.rerollInfo;
			if (!string.IsNullOrEmpty(info))
			{
				//Show the info button and text
				rerollInfoButton.gameObject.SetActive(true);
				rerollInfoText.gameObject.SetActive(true);
				rerollInfoText.text = info;
			}
			else
			{
				//Hide the button
				rerollInfoButton.gameObject.SetActive(false);				
			}
		}
	}

	private void ResetInfoText()
	{
		if (rerollInfoText != null)
		{
			rerollInfoText.text = string.Empty;
		}

		if (rerollInfoButton != null)
		{
			rerollInfoButton.isOn = false;
			rerollInfoButton.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// After the phase check, both choice buttons hide so that only one choice is sent per battle;
	/// the UI stays locked until ClaimLootResponse or OnServerError.
	/// </summary>
	void OnRewardSelected()
	{
		if(EventRewardsPanel.HasPhaseChanged())
		{
			new TalreRia.CustomEvent("rewards_panel_error").Category("skirmish").Subcategory("phase_change_error").Value("rewards_selected").Send();
			string headerText = LanguageManager.instance.GetValue("EventPhaseComplete");
			string contentText = LanguageManager.instance.GetValue("EventPhaseCompleteMessage");
			ErrorPanel.DoStandardError(headerText, contentText, null, null);
			Close();
			return;
		}
		
		_chooseRewardButton.gameObject.SetActive(false);
		_chooseShipButton.gameObject.SetActive(false);
		_rewardSelectedOutline.SetActive(true);

		GameEvent gameEvent = Account.Instance.character.GetCurrentEvent();
		UIMgr.Instance.IsUILocked = true;
		EventMessages.SkirmishClaimLoot(gameEvent.instance_id, gameEvent.opened_phase, ClaimLootResponse, OnServerError);
	} 

	/// <summary>
	/// resetAnimations clears the damage markers before AnimateHeal shows the heal marker.
	/// </summary>
	void OnRepairShipSelected()
	{
		if(EventRewardsPanel.HasPhaseChanged())
		{
			new TalreRia.CustomEvent("rewards_panel_error").Category("skirmish").Subcategory("phase_change_error").Value("repair_selected").Send();
			string headerText = LanguageManager.instance.GetValue("EventPhaseComplete");
			string contentText = LanguageManager.instance.GetValue("EventPhaseCompleteMessage");
			ErrorPanel.DoStandardError(headerText, contentText, null, null);
			Close();
			return;
		}
		
		_chooseRewardButton.gameObject.SetActive(false);
		_chooseShipButton.gameObject.SetActive(false);

		resetAnimations();
		GameEvent gameEvent = Account.Instance.character.GetCurrentEvent();
		UIMgr.Instance.IsUILocked = true;
		EventMessages.SkirmishHullRepair(gameEvent.instance_id, gameEvent.opened_phase, RepairHullResponse, OnServerError);
	}
	/// <summary>
	/// Fills the bonus list when loot came back; the reroll button shows with its premium cost
	/// while rerollsAvailable is above 0 and hides at 0.
	/// </summary>
	void ClaimLootResponse(NetMsg.Response response)
	{
      	UIMgr.Instance.IsUILocked = false;

		Rewards.EphemeralResponse claimResponse = new Rewards.EphemeralResponse();
		response.DeserializeInto(claimResponse);

		if(claimResponse.rewards.HasLoot()) 
		{
			_bonusRewardItems.Set(claimResponse.rewards.loot.ToArray());
		}
		GameEvent.SkirmishEventContent content = Account.Instance.character.GetCurrentEvent().SkirmishContent;
		if (content.rerollsAvailable > 0)
		{
			_rerollButton.gameObject.SetActive(true);

			Cost cost = new Cost(content.rerollCost, Currency.PremiumPurchasable);
			_rerollButton.Set(LanguageManager.Get("skirmishEventRerollButton"), cost);
		}
		else 
		{
			_rerollButton.gameObject.SetActive(false);
		}

		SetRerollInfoText();
		StartCoroutine(AnimateReward()); 
	}

	/// <summary>
	/// The response body is not read; the repaired hull comes from the current event's content and
	/// replaces the expected value used by AnimateHeal.
	/// </summary>
	void RepairHullResponse(NetMsg.Response _response)
	{
		UIMgr.Instance.IsUILocked = false;

        GameEvent gameEvent = Account.Instance.character.GetCurrentEvent();
        GameEvent.SkirmishEventContent content = (GameEvent.SkirmishEventContent)gameEvent.content;
		_repairedHull = content.hull;

		_shipSelectedOutline.SetActive(true);
		StartCoroutine(AnimateHeal());
	}

    void OnServerError(NetMsg.Response response)
    {
        // don't resume when the error panel is closed
        _resumer = null;

		// OnClose is handed over as the error panel's callback, and with _resumer now null it
		// opens no follow-up panel.
		ErrorPanel.DoStandardErrorUnlockUI(response, OnClose);
    }

	/// <summary>
	/// Over 1.5 s moves the bar and text from current to repaired hull; going from 40 to 70, the
	/// halfway frame shows 55. The percent is clamped, so the last frame shows the repaired value
	/// exactly.
	/// </summary>
	IEnumerator AnimateHeal() 
	{
		_damageHeal.SetActive(true);
		float duration = 1.5f;
		float journey = 0.0f;

		while (journey <= duration) 
		{
			journey += Time.deltaTime;
			float percent = Mathf.Clamp01(journey / duration);
			float totalRepair = _repairedHull - _currentHull;
			float currentRepair = (totalRepair * percent + _currentHull);
			_hullProgressbar.value = Mathf.Lerp(_currentHull, _repairedHull, percent);
			_hullCurrentText.text = "" + (int)currentRepair;

			yield return null;
		}
		// Tagged with _scaleSequence so that resetAnimations can kill it.
		scaleSequence = DOTween.Sequence().SetId(_scaleSequence);
		scaleSequence.Append(_hullCurrentText.GetComponent<RectTransform>().DOPunchScale(new Vector3(1.15f, 1.15f, 1f), .5f, 0, 0));
		
		yield return Yielders.Seconds(1f);

		ToggleCloseButtonOn();
	}

	/// <summary>
	/// Shows the claim particle and enables the close button after one second.
	/// </summary>
	IEnumerator AnimateReward() 
	{
		_rewardClaimedParticle.SetActive(true);
		_chooseRewardButton.gameObject.SetActive(false);

		yield return Yielders.Seconds(1f);
		
		ToggleCloseButtonOn();
	}

	void ToggleCloseButtonOn()
	{
		closeBtn.interactable = true;
	}

	/// <summary>
	/// Unsubscribes itself first so that only one subscription exists at a time, then pops the head
	/// of the queue, subscribes again and shows it; each popup's completion event calls this for
	/// the next. An empty queue is cleared and, on a win, fires the tutorial event.
	/// </summary>
	void ShowSkirmishReward()
	{
		var popup = SpecialRewardPopup.Get();
		popup.PopupAnimationsComplete -= ShowSkirmishReward;

		if(_skirmishRewards.Count > 0)
		{
			var reward = _skirmishRewards[0];
			_skirmishRewards.RemoveAt(0);

			popup.PopupAnimationsComplete += ShowSkirmishReward;
			popup.ShowReward(reward, new Vector3(.5f, .5f, .5f), this.transform.position, 2f);
		}
		else
		{
			_skirmishRewards = null;
			if (IsBattleSuccess)
			{
				TutorialStateMachineManager.Instance.FireEvent(new Dictionary<string, string>() { { "event", "win_skirmish_battle" } });
			}
		}
	}

	/// <summary>
	/// Resumer targets chosen in SkirmishReward, opened after OnClose.
	/// </summary>
	private void OpenStartSkirmishPanel()
	{
		UIMgr.Instance.EnsurePanel<SkirmishEventDashboard>((SkirmishEventDashboard p) => {
			p.Open();
		});
	}

	private void NextSkirmishBattlePanel()
	{
		UIMgr.Instance.EnsurePanel<SkirmishBattleStartPanel>((SkirmishBattleStartPanel p) => {
			p.Open();
		});
	}
}
