/*
 * Reveals the rewards of a store purchase one at a time, in pages of ten, then offers buy-again,
 * continue and dismiss-all-crew buttons. OnEnter calls StartPurchaseDisplay, which starts the
 * DisplayResults coroutine. For each page, DisplayResults sets _currIndex, starts
 * DisplayItemRewards and waits on _waitingNext. DisplayItemRewards flies bigRewardItem into each
 * slot and waits on _waitingOnAnim, which AnimateResults clears. A pack reward makes
 * AnimateResults wait on _waitingOnUser until the player picks one of the crew choices and the
 * server confirms it. Start must run before use so the buttons are wired; OnExit clears the
 * per-visit state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using DG.Tweening;
using MiniJSON;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PurchaseResultsPanel : UIPanel
{
	/// <summary>
	/// References for the info card shown while a crew choice is long-pressed. ToggleCanvas does
	/// nothing when no canvas is assigned.
	/// </summary>
	[Serializable]
	public class ToolTipInfo
	{
		public CanvasGroup infoCanvas;
		public RectTransform infoRect;
		public ShipBattleActionDisplay battleAction;
		public ShipBattleAbilityItem abilityItem;
		public SkillDisplay[] skills;
		public TextMeshProUGUI traits;
		public UITooltip tooltip;
		public void ToggleCanvas(bool isVisible)
		{
			if ((bool)infoCanvas)
			{
				UIExtensions.SetVisible(infoCanvas, isVisible);
			}
		}
	}

	/// <summary>
	/// One card of the pick-one crew screen. SetCrewInfo fills it, Show grows it into view, and
	/// HideUnselected shrinks it away when another card is picked.
	/// </summary>
	[Serializable]
	public class CrewChoice
	{
		public WebSprite crewImage;

		public LongPressEventTrigger infoTrigger;

		public TextMeshProUGUI crewName;

		public TextMeshProUGUI unownedTxt;

		public WebSprite crewIcon;

		public CanvasGroup crewCanvas;

		public SkillDisplay[] crewSkills;

		public RarityDisplay crewRarity;

		public RarityDisplay bestOwnedRarity;

		public ParticleSystem crewParticles;

		public int index;

		public Button selectionBtn;

		private OpenPack _pack;

		/// <summary>
		/// SetCrewInfo writes index i here for each skill it shows, so this array needs at least as
		/// many slots as crewSkills.
		/// </summary>
		public SkillEntry[] skillEntries = new SkillEntry[3];

		public ShipBattle.UnitAction action;

		public List<string> traits;

		/// <summary>
		/// The button fades almost at once, but the card takes one second to shrink and fade. The
		/// particles start right away.
		/// </summary>
		public void HideUnselected()
		{
			selectionBtn.image.DOFade(0f, 0.02f);
			crewCanvas.DOFade(0f, 1f).SetEase(Ease.OutSine);
			crewCanvas.transform.DOScale(0.01f, 1f).SetEase(Ease.OutSine);
			crewParticles.Play();
		}

		/// <summary>
		/// The delay lets DisplayChoice stagger the cards. The particles play only after the card
		/// has reached full scale.
		/// </summary>
		public void Show(float delay = 0f)
		{
			crewCanvas.DOFade(1f, 0.3f).SetDelay(delay).SetEase(Ease.InSine);
			crewCanvas.transform.DOScale(1f, 0.3f).SetDelay(delay).SetEase(Ease.InSine)
				.OnComplete(delegate
				{
					crewParticles.Play();
				});
		}
	}

	public CanvasGroup displayItem;

	public CanvasGroup pickThreeCanvas;

	public CanvasGroup displayPurchaseBtn;

	public CanvasGroup nextGrp;

	public Button nextBtn;

	public RectTransform itemListRoot;

	public ItemDisplay rewardItem;

	public ItemDisplay bigRewardItem;

	public BuyButton summonAgainBtn;

	public Button continueBtn;

	public string parentLayoutName;

	public List<Reward> purchaseResults;

	public List<ItemDisplay> rewardList;

	public string purchaseSymbol;

	public Cost purchaseCost;

	/// <summary>
	/// Each successful repurchase lowers this by one. DisplayPurchaseButtons hides buy-again once
	/// it is 1 or less.
	/// </summary>
	public int purchasesAvailable = 1;

	/// <summary>
	/// Set when the purchase popup completes and cleared in every response branch. While it is set,
	/// PurchaseItemAgain ignores further clicks.
	/// </summary>
	private bool inPurchase;

	/// <summary>
	/// Resting position of bigRewardItem, captured in Start. Each reveal snaps the item back here
	/// before flying it to a slot.
	/// </summary>
	private Vector3 bigRewardPos;

	/// <summary>
	/// DisplayChoice sets pack and packRewardIndex. OnSelected sends the pack id, and
	/// OnSelectedCrewChoice writes the chosen crew into purchaseResults at packRewardIndex.
	/// </summary>
	private OpenPack pack;

	private int packRewardIndex;

	public AudioClip[] uiSounds;

	public AudioClip selectJackpotSound;

	public AudioClip itemSound;

	public Sprite mysteryImg;

	public TopHudBar topHudBar;

	[HideInInspector]
	public Action onContinue;

	public string stuffType;

	public gof gofScript;

	[HideInInspector]
	public bool showRePurchaseButton = true;

	/// <summary>
	/// True while the pick-one screen waits for a choice. ShowSelected clears it.
	/// </summary>
	private bool _waitingOnUser;

	/// <summary>
	/// AnimateResults clears this at its end. DisplayItemRewards sets it again before each reveal.
	/// </summary>
	private bool _waitingOnAnim = true;

	/// <summary>
	/// The next button clears this, as does DisplayItemRewards after the last page.
	/// </summary>
	private bool _waitingNext = true;

	/// <summary>
	/// Index in purchaseResults of the first reward on the current page. It is always a multiple of
	/// 10.
	/// </summary>
	private int _currIndex;

	/// <summary>
	/// Highest crew rarity seen from standard packs during this visit. OnExit reports it.
	/// </summary>
	private int _stdBestCrewRarity;

	/// <summary>
	/// Pause before the first reveal of a page. OnEnter sets 1.3 seconds; each repurchase sets 0.5
	/// seconds.
	/// </summary>
	private float _initialWait = 0.3f;

	public FastForwardButton fastForward;

	public CanvasGroup dismissBtnGrp;

	public Button btnDismissAllCrew;

	public ItemDisplay dismissAllBtnItemDisplay;

	public override UIMgr.LayerNames Layer => UIMgr.LayerNames.Store;

	/// <summary>
	/// Passing false locks the whole UI and disables the dismiss button during a sell request.
	/// Passing true undoes both.
	/// </summary>
	private bool ToggleUILockAndDismissButton
	{
		set
		{
			UIMgr.Instance.IsUILocked = !value;
			btnDismissAllCrew.interactable = value;
		}
	}

	public ToolTipInfo tooltipInfo;

	public CrewChoice[] crewChoices;

	protected override bool CanInitializeBeforeDisablingChildren()
	{
		return false;
	}

	/// <summary>
	/// Runs on long press. It fills the info card from the choice's action, skill entries and
	/// traits, places it beside the crew image, and fades it in after 0.1 seconds.
	/// </summary>
	private void ShowInfo(CrewChoice choice)
	{
		tooltipInfo.battleAction.Set(choice.action, false);
		ImageRef i = tooltipInfo.battleAction.stat.ImageRefForType(choice.action.bonusType);
		tooltipInfo.abilityItem.SetAbility(choice.action, i);
		for (int j = 0; j < tooltipInfo.skills.Length; j++)
		{
			if (j < choice.crewSkills.Length)
			{
				SkillEntry se = choice.skillEntries[j];
				tooltipInfo.skills[j].gameObject.SetActive(value: true);
				tooltipInfo.skills[j].Set(se);
			}
			else
			{
				tooltipInfo.skills[j].gameObject.SetActive(value: false);
			}
		}
		// Traits are joined with a comma before every name except the first, so two traits read
		// "A, B".
		StringBuilder sb = new StringBuilder();
		ConfigFromServer instance = ConfigFromServer.Instance;
		for (int k = 0; k < choice.traits.Count; k++)
		{
			if (k > 0)
			{
				sb.Append(", ");
			}
			sb.Append(instance.NameForTrait(choice.traits[k]));
		}
		tooltipInfo.traits.text = sb.ToString();
		tooltipInfo.tooltip.SetPosition(choice.crewImage.GetComponent<RectTransform>(), tooltipInfo.infoRect, null, false);
		tooltipInfo.infoCanvas.DOFade(1f, 0.2f).SetDelay(0.1f).SetEase(Ease.InSine);
	}

	/// <summary>
	/// Fills a choice card from a pack reward. It also states how the player already holds that
	/// crew.
	/// </summary>
	private void SetCrewInfo(CrewChoice choice, Reward reward)
	{
		if (reward.fullBody != null)
		{
			choice.crewImage.ImageRef = reward.fullBody;
		}
		choice.action = reward.action;
		choice.traits = reward.traits;
		choice.crewName.text = reward.name;
		int num = 0;
		int num2 = 0;
		// Looks at owned copies of the same crew that are not in buy-back and keeps the highest
		// rarity in num2.
		foreach (OwnedCrew crew in Account.Instance.character.crew)
		{
			if (crew.symbol == reward.symbol && !crew.inBuyBackState)
			{
				num++;
				if (crew.rarity > num2)
				{
					num2 = crew.rarity;
				}
			}
		}
		int num3 = Account.Instance.character.FindStoredImmortalQuantityForId(reward.id);
		// Copies held in stored immortal quantity take priority over owned ones. Owned rarity 3
		// with none stored shows the best-owned rarity. None owned with 2 stored shows "Frozen",
		// and so does owned with some stored. None owned and none stored shows "Unowned".
		if (num2 > 0 && num3 == 0)
		{
			choice.bestOwnedRarity.gameObject.SetActive(value: true);
			choice.unownedTxt.gameObject.SetActive(value: false);
		}
		else
		{
			choice.bestOwnedRarity.gameObject.SetActive(value: false);
			choice.unownedTxt.gameObject.SetActive(value: true);
			if (num3 > 0)
			{
				choice.unownedTxt.text = LanguageManager.instance.GetValue("Frozen");
			}
			else
			{
				choice.unownedTxt.text = LanguageManager.instance.GetValue("Unowned");
			}
		}
		choice.bestOwnedRarity.SetRarity(num2, reward.rarity);
		for (int i = 0; i < choice.crewSkills.Length; i++)
		{
			if (i < reward.skillEntries.Length)
			{
				choice.crewSkills[i].gameObject.SetActive(value: true);
				choice.skillEntries[i] = reward.skillEntries[i];
				choice.crewSkills[i].Set(choice.skillEntries[i]);
			}
			else
			{
				choice.crewSkills[i].gameObject.SetActive(value: false);
			}
		}
		// The card starts invisible at near-zero scale, so that Show can grow it in. The selection
		// button fades back in in case an earlier pick hid it.
		choice.crewRarity.SetRarity(1, reward.rarity);
		choice.selectionBtn.image.DOFade(1f, 0.1f);
		choice.crewCanvas.DOFade(0f, 0.01f);
		choice.crewCanvas.transform.DOScale(0.02f, 0.01f);
	}

	/// <summary>
	/// Flies the chosen reward from the card to the page slot of the pack. The modulo maps a result
	/// index to a slot, so index 13 with ten slots lands on slot 3. Clearing _waitingOnUser lets
	/// AnimateResults go on.
	/// </summary>
	private void ShowSelected(CrewChoice choice)
	{
		choice.selectionBtn.image.DOFade(0f, 0.02f);
		choice.crewCanvas.DOFade(0f, 0.5f).SetEase(Ease.OutSine);
		SpecialRewardPopup.Get().ShowReward(purchaseResults[packRewardIndex], choice.crewCanvas.transform.position, rewardList[packRewardIndex % rewardList.Count].transform.position);
		_waitingOnUser = false;
	}

	/// <summary>
	/// Interaction is switched off before the fade starts, so the group cannot be clicked while it
	/// fades.
	/// </summary>
	private void FadeOutCanvas(CanvasGroup canvas, float fadeTime = 0.5f)
	{
		canvas.interactable = false;
		canvas.blocksRaycasts = false;
		DOTween.To(() => canvas.alpha, delegate(float x)
		{
			canvas.alpha = x;
		}, 0f, fadeTime).SetEase(Ease.Linear);
	}

	/// <summary>
	/// Alpha is reset to 0 first, so the fade always starts from invisible even if the group was
	/// showing.
	/// </summary>
	private void FadeInCanvas(CanvasGroup canvas, float fadeTime = 0.5f)
	{
		canvas.alpha = 0f;
		canvas.interactable = true;
		canvas.blocksRaycasts = true;
		DOTween.To(() => canvas.alpha, delegate(float x)
		{
			canvas.alpha = x;
		}, 1f, fadeTime).SetEase(Ease.Linear);
	}

	/// <summary>
	/// All choice buttons are disabled first so that a second tap cannot send another choose
	/// request. On success, the first loot entry is the picked crew. On failure, the buttons are
	/// enabled again and the standard error is shown.
	/// </summary>
	private void OnSelected(int index)
	{
		for (int i = 0; i < crewChoices.Length; i++)
		{
			crewChoices[i].selectionBtn.interactable = false;
		}
		PackMessages.Choose(pack.id, pack.bundle, index, delegate(NetMsg.Response response)
		{
			Rewards rewards = new Rewards();
			response.DeserializeInto("rewards", rewards);
			OnSelectedCrewChoice(TrilleonAutomation.AutomationExtensions.First(rewards.loot), index);
		}, delegate(NetMsg.Response response)
		{
			for (int k = 0; k < crewChoices.Length; k++)
			{
				crewChoices[k].selectionBtn.interactable = true;
			}
			ErrorPanel.DoStandardError(response);
		});
	}

	/// <summary>
	/// Plays the crew's voice line when the reward resolves to a crew. The pack entry is then
	/// replaced by the chosen crew, so later display and dismiss-cost passes treat it as crew.
	/// </summary>
	private void OnSelectedCrewChoice(Reward reward, int selectedIndex)
	{
		Crew crew = reward.instance.GetCrew();
		if (crew != null)
		{
			crew.PlayVOClip("hero");
		}
		purchaseResults[packRewardIndex] = reward;
		for (int i = 0; i < crewChoices.Length; i++)
		{
			if (i != selectedIndex)
			{
				crewChoices[i].HideUnselected();
			}
			else
			{
				ShowSelected(crewChoices[i]);
			}
		}
	}

	/// <summary>
	/// Sells every crew reward on the current page. The page runs from _currIndex up to, but not
	/// including, RewardIndexForNextPage().
	/// </summary>
	private void SellAllCrewRewards()
	{
		ToggleUILockAndDismissButton = false;
		List<int> crewIds = new List<int>();
		List<int> rewardIndices = new List<int>();
		int num = _currIndex;
		int num2 = RewardIndexForNextPage();
		for (int i = num; i < num2; i++)
		{
			Reward reward = purchaseResults[i];
			if (reward != null && reward.type == Reward.Type.crew)
			{
				crewIds.Add(reward.instance.GetCrew().id);
				rewardIndices.Add(i);
			}
		}
		// Loot entry j is matched by position to rewardIndices[j]. With the page starting at 10
		// and crew at 12 and 15, the loot replaces slots 2 and 5. Quantities are added into the
		// first loot reward so that one popup shows the total.
		CrewMessages.SellMany(crewIds.ToArray(), delegate(NetMsg.Response response)
		{
			Rewards rewards = new Rewards();
			response.DeserializeInto("rewards", rewards);
			if (rewards.HasLoot())
			{
				Reward reward2 = null;
				for (int j = 0; j < rewards.loot.Count; j++)
				{
					int index = rewardIndices[j];
					rewardList[index - _currIndex].Set(rewards.loot[j]);
					purchaseResults[index] = rewards.loot[j];
					if (reward2 == null)
					{
						reward2 = rewards.loot[j];
					}
					else
					{
						reward2.quantity += rewards.loot[j].quantity;
					}
				}
				if (reward2 != null)
				{
					SpecialRewardPopup.Get().ShowReward(reward2, Vector3.zero, Vector3.zero, 1f, null);
				}
			}
			RecalculateBtnDismissCrewActive();
			ToggleUILockAndDismissButton = true;
		}, delegate(NetMsg.Response response)
		{
			ToggleUILockAndDismissButton = true;
			ErrorPanel.DoStandardError(response);
		});
	}

	/// <summary>
	/// i is the slot on the page and j is the index in purchaseResults. Crew and ship rewards get a
	/// popup and a 2.2 second pause. A pack opens the pick-one screen and blocks until a choice is
	/// made. Every other type goes straight to setting the slot.
	/// </summary>
	private IEnumerator AnimateResults(int i, int j)
	{
		bigRewardItem.transform.DOScale(0.1f, 0.01f);
		bigRewardItem.transform.DOMove(bigRewardPos, 0.1f);
		rewardList[i].amountObj.alpha = 0f;
		rewardList[i].itemCanvas.SetVisible(isVisible: true);
		UISoundMgr.PlayClip(itemSound);
		if (purchaseResults[j].type == Reward.Type.crew || purchaseResults[j].type == Reward.Type.ship)
		{
			SpecialRewardPopup.Get().ShowReward(purchaseResults[j], rewardList[i].transform.position, rewardList[i].transform.position);
			yield return Yielders.Seconds(2.2f);
		}
		else if (purchaseResults[j].type == Reward.Type.pack)
		{
			_waitingOnUser = true;
			DisplayChoice(i, j);
			// Yields one frame at a time until ShowSelected clears the flag.
			while (_waitingOnUser)
			{
				yield return null;
			}
			for (int k = 0; k < crewChoices.Length; k++)
			{
				crewChoices[k].crewParticles.Stop();
			}
			yield return Yielders.Seconds(0.3f);
			UIExtensions.SetVisible(pickThreeCanvas, isVisible: false);
			fastForward.gameObject.SetActive(value: true);
			yield return Yielders.Seconds(1.8f);
		}
		// If the slot replaces its reward, the new one is stored back so the dismiss total stays
		// current.
		rewardList[i].Set(purchaseResults[j], true, null, true, delegate(Reward newDisplayReward)
		{
			purchaseResults[j] = newDisplayReward;
			OnItemDisplayChanged(i);
		});
		_waitingOnAnim = false;
	}

	private void OnItemDisplayChanged(int index)
	{
		RecalculateBtnDismissCrewActive();
	}

	/// <summary>
	/// The button stays hidden unless the environment flag is on and the tutorial is complete.
	/// Otherwise it adds up the predicted sell reward of every crew on the current page. The group
	/// shows only when there is a total. A page with no crew passes null to the item display.
	/// </summary>
	private void RecalculateBtnDismissCrewActive()
	{
		bool active = Account.Instance.environment.dismissAllCrewFromPurchaseResultsPanel && Account.Instance.character.IsNPETutorialComplete();
		if (!active)
		{
			btnDismissAllCrew.gameObject.SetActive(value: false);
			return;
		}
		Reward reward = null;
		int num = _currIndex;
		int num2 = RewardIndexForNextPage();
		for (int i = num; i < num2; i++)
		{
			Reward reward2 = purchaseResults[i];
			if (reward2 != null && reward2.type == Reward.Type.crew)
			{
				Crew crew = reward2.instance.GetCrew();
				Reward reward3 = TrilleonAutomation.AutomationExtensions.First(Account.Instance.character.CreateRewardsForSellingCrew(crew));
				if (reward == null)
				{
					reward = reward3;
				}
				else
				{
					reward.quantity += reward3.quantity;
				}
			}
		}
		if (reward != null)
		{
			DisplayDismissButton();
		}
		else
		{
			UIExtensions.SetVisible(dismissBtnGrp, isVisible: false);
		}
		dismissAllBtnItemDisplay.Set(reward);
	}

	/// <summary>
	/// With 23 results and _currIndex 20, this returns min(30, 23) = 23.
	/// </summary>
	private int RewardIndexForNextPage()
	{
		int num = _currIndex;
		return Math.Min(num + 10, purchaseResults.Count);
	}

	/// <summary>
	/// The page count is rounded up: 23 results gives 2, plus 1 for the remainder, so pages start
	/// at 0, 10 and 20. Each page waits for _waitingNext before the next one begins. With null
	/// results, nothing runs after the initial reset.
	/// </summary>
	private IEnumerator DisplayResults()
	{
		UIExtensions.SetVisible(pickThreeCanvas, isVisible: false);
		UIExtensions.SetVisible(displayItem, isVisible: true);
		bigRewardItem.itemCanvas.alpha = 0f;
		bigRewardItem.transform.DOScale(0.1f, 0.01f);
		if (purchaseResults != null)
		{
			int num = purchaseResults.Count / 10;
			if (purchaseResults.Count % 10 > 0)
			{
				num++;
			}
			for (int i = 0; i < num; i++)
			{
				_waitingNext = true;
				_currIndex = i * 10;
				StartCoroutine(DisplayItemRewards());
				while (_waitingNext)
				{
					yield return null;
				}
			}
			UIExtensions.SetVisible(nextGrp, isVisible: false);
			RecalculateBtnDismissCrewActive();
			DisplayPurchaseButtons();
		}
	}

	/// <summary>
	/// Reveals the results of the page that starts at _currIndex. num is capped by what remains, so
	/// 23 results at index 20 gives 3. The first loop shows exactly num of the ten slots, so
	/// rewardList must hold at least ten.
	/// </summary>
	private IEnumerator DisplayItemRewards()
	{
		UIExtensions.SetVisible(pickThreeCanvas, isVisible: false);
		UIExtensions.SetVisible(displayItem, isVisible: true);
		fastForward.gameObject.SetActive(value: true);
		UIExtensions.SetVisible(nextGrp, isVisible: false);
		UIExtensions.SetVisible(dismissBtnGrp, isVisible: false);
		bigRewardItem.itemCanvas.alpha = 0f;
		bigRewardItem.transform.DOScale(0.1f, 0.01f);
		int num = 10;
		if (purchaseResults != null)
		{
			if (purchaseResults.Count - _currIndex < 10)
			{
				num = purchaseResults.Count - _currIndex;
			}
			for (int i = 0; i < 10; i++)
			{
				rewardList[i].gameObject.SetActive(i < num);
			}
			yield return new WaitForSeconds(_initialWait);
			if (purchaseResults.Count - _currIndex < 10)
			{
				num = purchaseResults.Count - _currIndex;
			}
			// Each slot starts as a mystery sprite. The big item shows the real reward at the
			// centre and fades in while it flies and grows to 1.4 over the slot. When the fade-in
			// completes, its alpha drops to 0, so the item seems to land in the slot.
			for (int j = 0; j < num; j++)
			{
				rewardList[j].gameObject.SetActive(value: true);
				rewardList[j].imgReward.ImageCom.sprite = mysteryImg;
				bigRewardItem.Set(purchaseResults[j + _currIndex]);
				bigRewardItem.itemCanvas.alpha = 0f;
				bigRewardItem.transform.DOScale(0.1f, 0.01f);
				bigRewardItem.transform.DOMove(bigRewardPos, 0.01f);
				rewardList[j].amount = bigRewardItem.amount;
				_waitingOnAnim = true;
				bigRewardItem.itemCanvas.DOFade(1f, 0.2f).SetEase(Ease.OutSine).OnComplete(delegate
				{
					bigRewardItem.itemCanvas.alpha = 0f;
				});
				bigRewardItem.transform.DOMove(rewardList[j].transform.position, 0.2f).SetEase(Ease.OutSine);
				bigRewardItem.transform.DOScale(1.4f, 0.18f).SetEase(Ease.OutSine).OnComplete(delegate
				{
					// This closure reads j when the tween finishes. That is still the current
					// item, because the loop does not move on until AnimateResults clears
					// _waitingOnAnim.
					StartCoroutine(AnimateResults(j, j + _currIndex));
				});
				while (_waitingOnAnim)
				{
					yield return null;
				}
				yield return Yielders.Seconds(0.3f);
			}
			// When more results remain, _waitingNext stays true and the next button must release
			// it. After the last page, it is cleared here.
			if (_currIndex + num < purchaseResults.Count)
			{
				DisplayNextButton();
				RecalculateBtnDismissCrewActive();
			}
			else
			{
				_waitingNext = false;
			}
		}
	}

	/// <summary>
	/// Buy-again is hidden when there is no cost or at most one purchase remains. With
	/// purchasesAvailable at 2, one repurchase brings it to 1, and the button is gone next time.
	/// Once showRePurchaseButton is false, it stays false until OnExit resets it. This also reopens
	/// the top bar that StartPurchaseDisplay closed.
	/// </summary>
	private void DisplayPurchaseButtons()
	{
		displayPurchaseBtn.alpha = 0f;
		displayPurchaseBtn.interactable = true;
		displayPurchaseBtn.blocksRaycasts = true;
		DOTween.To(() => displayPurchaseBtn.alpha, delegate(float x)
		{
			displayPurchaseBtn.alpha = x;
		}, 1f, 0.3f).SetEase(Ease.Linear);
		if (purchaseCost == null || purchasesAvailable <= 1)
		{
			showRePurchaseButton = false;
		}
		fastForward.StopPulse();
		fastForward.gameObject.SetActive(value: false);
		topHudBar.Open(true);
		UIExtensions.SetVisible(topHudBar.overlayGroup, isVisible: true);
		summonAgainBtn.gameObject.SetActive(showRePurchaseButton);
	}

	private void DisplayNextButton()
	{
		nextGrp.alpha = 0f;
		nextGrp.interactable = true;
		nextGrp.blocksRaycasts = true;
		DOTween.To(() => nextGrp.alpha, delegate(float x)
		{
			nextGrp.alpha = x;
		}, 1f, 0.3f).SetEase(Ease.Linear);
		fastForward.StopPulse();
		fastForward.gameObject.SetActive(value: false);
		nextBtn.gameObject.SetActive(value: true);
	}

	private void DisplayDismissButton()
	{
		dismissBtnGrp.alpha = 0f;
		dismissBtnGrp.interactable = true;
		dismissBtnGrp.blocksRaycasts = true;
		DOTween.To(() => dismissBtnGrp.alpha, delegate(float x)
		{
			dismissBtnGrp.alpha = x;
		}, 1f, 0.3f).SetEase(Ease.Linear);
	}

	/// <summary>
	/// Opens the pick-one screen from slot i at tiny scale and moves it to the centre. It records
	/// the pack and its result index j. A crew-type reward gets 1 as its first rarity value; other
	/// types get their own rarity for both. crewChoices must have at least as many cards as the
	/// pack has choices.
	/// </summary>
	private void DisplayChoice(int i, int j)
	{
		fastForward.StopPulse();
		fastForward.gameObject.SetActive(value: false);
		gofScript.Jackpot();
		pickThreeCanvas.transform.DOScale(0.01f, 0.01f);
		pickThreeCanvas.transform.DOMove(rewardList[i].transform.position, 0.01f);
		pack = purchaseResults[j].instance.GetOpenPack();
		packRewardIndex = j;
		rewardList[i].imgReward.ImageCom.sprite = mysteryImg;
		Reward.Type type = purchaseResults[j].type;
		if (type != Reward.Type.crew)
		{
			rewardList[i].SetRarity(purchaseResults[j].rarity, purchaseResults[j].rarity);
		}
		else
		{
			rewardList[i].SetRarity(1, purchaseResults[j].rarity);
		}
		pickThreeCanvas.alpha = 0f;
		pickThreeCanvas.interactable = true;
		pickThreeCanvas.blocksRaycasts = true;
		for (int k = 0; k < pack.choices.Length; k++)
		{
			crewChoices[k].selectionBtn.interactable = true;
			SetCrewInfo(crewChoices[k], pack.choices[k]);
		}
		UISoundMgr.PlayClip(selectJackpotSound);
		pickThreeCanvas.DOFade(1f, 0.4f).SetEase(Ease.OutSine);
		pickThreeCanvas.transform.DOScale(1f, 0.67f).SetEase(Ease.OutSine);
		// Once the screen has arrived, the cards appear in staggered order: the middle one at 0.3
		// seconds, the right at 0.4 and the left at 0.5.
		pickThreeCanvas.transform.DOMove(Vector3.zero, 0.67f).SetEase(Ease.OutSine).OnComplete(delegate
		{
			crewChoices[1].Show(0.3f);
			crewChoices[2].Show(0.4f);
			crewChoices[0].Show(0.5f);
			UISoundMgr.PlayClip(uiSounds[0]);
		});
	}

	/// <summary>
	/// index is a parameter, so each listener keeps its own slot number. OnExit removes these
	/// listeners, and OnEnter adds them again on every visit.
	/// </summary>
	private void SetChoiceBtn(Button choiceBtn, int index)
	{
		choiceBtn.onClick.AddListener(delegate
		{
			OnSelected(index);
		});
	}

	/// <summary>
	/// Runs on entry and again after each repurchase, so purchaseResults must be set before it is
	/// called. Standard packs update the best crew rarity before the reveal. Fast-forward shows
	/// only when there is more than one result.
	/// </summary>
	private void StartPurchaseDisplay()
	{
		topHudBar.Close();
		if (IsStandardPack())
		{
			UpdateStdBestCrewRarity();
		}
		summonAgainBtn.Set("Buy Again", purchaseCost);
		for (int i = 0; i < rewardList.Count; i++)
		{
			UIExtensions.SetVisible(rewardList[i].itemCanvas, isVisible: false);
		}
		UIExtensions.SetVisible(displayItem, isVisible: true);
		UIExtensions.SetVisible(displayPurchaseBtn, isVisible: false);
		UIExtensions.SetVisible(nextGrp, isVisible: false);
		UIExtensions.SetVisible(dismissBtnGrp, isVisible: false);
		fastForward.gameObject.SetActive(purchaseResults.Count > 1);
		StartCoroutine(DisplayResults());
	}

	protected override void OnDeactivate()
	{
		fastForward.StopPulse();
		base.OnDeactivate();
	}

	protected override void OnHide()
	{
		fastForward.StopPulse();
		base.OnHide();
	}

	/// <summary>
	/// Reactivates the groups that OnExit deactivated and wires the choice buttons again before the
	/// reveal starts.
	/// </summary>
	protected override void OnEnter()
	{
		base.OnEnter();
		_stdBestCrewRarity = 0;
		tooltipInfo.ToggleCanvas(isVisible: false);
		UIMgr.Instance.ClosePanel<StoreFront>();
		gofScript.PortalOpen();
		_initialWait = 1.3f;
		for (int i = 0; i < crewChoices.Length; i++)
		{
			SetChoiceBtn(crewChoices[i].selectionBtn, i);
		}
		dismissBtnGrp.gameObject.SetActive(value: true);
		tooltipInfo.infoCanvas.gameObject.SetActive(value: true);
		nextGrp.gameObject.SetActive(value: true);
		StartPurchaseDisplay();
	}

	/// <summary>
	/// Clears the listeners and images of the choice cards, resets the pack, results and buy-again
	/// flag, and reports the best standard-pack crew rarity when there was one. Unused assets are
	/// unloaded after the image references are cleared.
	/// </summary>
	protected override void OnExit()
	{
		fastForward.StopPulse();
		base.OnExit();
		CrewChoice[] array = crewChoices;
		foreach (CrewChoice crewChoice in array)
		{
			crewChoice.selectionBtn.onClick.RemoveAllListeners();
			crewChoice.crewIcon.ImageRef = null;
			crewChoice.crewImage.ImageRef = null;
		}
		topHudBar.Close();
		StopCoroutine(DisplayResults());
		StopCoroutine(DisplayItemRewards());
		gofScript.PortalReset();
		pack = null;
		purchaseResults = null;
		showRePurchaseButton = true;
		if (_stdBestCrewRarity > 0)
		{
			Account.Instance.character.DispatchStandardPackCrewReceived(_stdBestCrewRarity);
			_stdBestCrewRarity = 0;
		}
		dismissBtnGrp.gameObject.SetActive(value: false);
		tooltipInfo.infoCanvas.gameObject.SetActive(value: false);
		nextGrp.gameObject.SetActive(value: false);
		Resources.UnloadUnusedAssets();
	}

	/// <summary>
	/// Existing listeners are removed first, so calling this again does not stack handlers. A long
	/// press shows the info card and release hides it.
	/// </summary>
	private void SetTrigger(CrewChoice choice)
	{
		if (choice.infoTrigger != null)
		{
			choice.infoTrigger.onLongPress.RemoveAllListeners();
			choice.infoTrigger.onReleased.RemoveAllListeners();
			choice.infoTrigger.onLongPress.AddListener(delegate
			{
				ShowInfo(choice);
			});
			choice.infoTrigger.onReleased.AddListener(delegate
			{
				tooltipInfo.ToggleCanvas(isVisible: false);
			});
		}
	}

	/// <summary>
	/// bigRewardPos is captured here, before any reveal moves the item. The next button hides every
	/// slot and then releases DisplayResults to start the next page.
	/// </summary>
	public void Start()
	{
		bigRewardPos = bigRewardItem.transform.position;
		CrewChoice[] array = crewChoices;
		foreach (CrewChoice choice in array)
		{
			SetTrigger(choice);
		}
		nextBtn.onClick.AddListener(delegate
		{
			foreach (ItemDisplay item in rewardList)
			{
				item.itemCanvas.SetVisible(isVisible: false);
			}
			_waitingNext = false;
		});
		continueBtn.onClick.AddListener(OnContinue);
		summonAgainBtn.button.onClick.AddListener(delegate
		{
			gofScript.BuyAgain();
			PurchaseItemAgain();
		});
		btnDismissAllCrew.onClick.AddListener(SellAllCrewRewards);
	}

	/// <summary>
	/// Ignored while a purchase is in flight. After the cost popup completes, the request is chosen
	/// by stuffType. On success, purchaseResults is replaced, purchasesAvailable drops by one and
	/// the display restarts with a shorter wait. On failure, the raw response is parsed as JSON:
	/// ecode 300 shows a currency shortage popup, and any other code shows a generic failure. An
	/// unknown stuffType shows an error without sending anything.
	/// </summary>
	private void PurchaseItemAgain()
	{
		if (!inPurchase)
		{
			Cost cost = purchaseCost;
			PurchasePopupPanel.Build().Cost(cost).OnCompletion(delegate
			{
				inPurchase = true;
				if (stuffType == "item_bundle")
				{
					CommerceMessages.ExecuteItemBundlePurchase(purchaseSymbol, isGift: false, parentLayoutName, delegate(NetMsg.Response response)
					{
						Rewards.EphemeralResponse ephemeralResponse2 = new Rewards.EphemeralResponse();
						response.DeserializeInto(ephemeralResponse2);
						purchaseResults = ephemeralResponse2.rewards.loot;
						purchasesAvailable--;
						_initialWait = 0.5f;
						StartPurchaseDisplay();
						inPurchase = false;
					}, delegate(NetMsg.Response error)
					{
						TalreRia.PurchaseFailResponse purchaseFailResponse = new TalreRia.PurchaseFailResponse();
						JsonSerializable.Deserialize(purchaseFailResponse, Json.Deserialize(error.rawRequest.text) as IDictionary<string, object>);
						if (purchaseFailResponse.ecode == 300)
						{
							string text = ((!Account.Instance.RmtEnabled()) ? LanguageManager.Get("DilithiumShortageBetaMessage") : "Out of Dilithium! Get more?");
							ConfirmationPopupPanel.Build().TTitle("DilithiumShortage").Message(text)
								.UseBigConfirm()
								.ConfirmText(LanguageManager.Get("Okay"))
								.OnConfirm(delegate
								{
									if (Account.Instance.RmtEnabled())
									{
										CurrencyStorePanel.OpenCurrency();
									}
								})
								.Show();
						}
						else
						{
							ConfirmationPopupPanel.Build().Title("Purchase Failed").TMessage("PurchaseFailureUnknown")
								.UseBigConfirm()
								.Show();
						}
						inPurchase = false;
					});
				}
				else if (stuffType == "offerV2")
				{
					// Unlike the other three request kinds, this one does not pass
					// parentLayoutName.
					CommerceMessages.ExecuteOfferV2Purchase(purchaseSymbol, isGift: false, delegate(NetMsg.Response response)
					{
						Rewards.EphemeralResponse ephemeralResponse = new Rewards.EphemeralResponse();
						response.DeserializeInto(ephemeralResponse);
						purchaseResults = ephemeralResponse.rewards.loot;
						purchasesAvailable--;
						_initialWait = 0.5f;
						StartPurchaseDisplay();
						inPurchase = false;
					}, delegate(NetMsg.Response error)
					{
						TalreRia.PurchaseFailResponse purchaseFailResponse6 = new TalreRia.PurchaseFailResponse();
						JsonSerializable.Deserialize(purchaseFailResponse6, Json.Deserialize(error.rawRequest.text) as IDictionary<string, object>);
						if (purchaseFailResponse6.ecode == 300)
						{
							string text3 = ((!Account.Instance.RmtEnabled()) ? LanguageManager.Get("DilithiumShortageBetaMessage") : "Out of Dilithium! Get more?");
							ConfirmationPopupPanel.Build().TTitle("DilithiumShortage").Message(text3)
								.UseBigConfirm()
								.ConfirmText(LanguageManager.Get("Okay"))
								.OnConfirm(delegate
								{
									if (Account.Instance.RmtEnabled())
									{
										CurrencyStorePanel.OpenCurrency();
									}
								})
								.Show();
						}
						else
						{
							ConfirmationPopupPanel.Build().Title("Purchase Failed").TMessage("PurchaseFailureUnknown")
								.UseBigConfirm()
								.Show();
						}
						inPurchase = false;
					});
				}
				else if (stuffType == "offer")
				{
					CommerceMessages.ExecuteDirectOfferPurchase(purchaseSymbol, isGift: false, parentLayoutName, delegate(NetMsg.Response response)
					{
						Rewards.EphemeralResponse ephemeralResponse4 = new Rewards.EphemeralResponse();
						response.DeserializeInto(ephemeralResponse4);
						purchaseResults = ephemeralResponse4.rewards.loot;
						purchasesAvailable--;
						_initialWait = 0.5f;
						StartPurchaseDisplay();
						inPurchase = false;
					}, delegate(NetMsg.Response error)
					{
						TalreRia.PurchaseFailResponse purchaseFailResponse4 = new TalreRia.PurchaseFailResponse();
						JsonSerializable.Deserialize(purchaseFailResponse4, Json.Deserialize(error.rawRequest.text) as IDictionary<string, object>);
						if (purchaseFailResponse4.ecode == 300)
						{
							string text2 = ((!Account.Instance.RmtEnabled()) ? LanguageManager.Get("DilithiumShortageBetaMessage") : "Out of Dilithium! Get more?");
							ConfirmationPopupPanel.Build().TTitle("DilithiumShortage").Message(text2)
								.UseBigConfirm()
								.ConfirmText(LanguageManager.Get("Okay"))
								.OnConfirm(delegate
								{
									if (Account.Instance.RmtEnabled())
									{
										CurrencyStorePanel.OpenCurrency();
									}
								})
								.Show();
						}
						else
						{
							ConfirmationPopupPanel.Build().Title("Purchase Failed").TMessage("PurchaseFailureUnknown")
								.UseBigConfirm()
								.Show();
						}
						inPurchase = false;
					});
				}
				else if (stuffType == "game_item")
				{
					CommerceMessages.ExecuteGameItemPurchase(purchaseSymbol, isGift: false, parentLayoutName, delegate(NetMsg.Response response)
					{
						Rewards.EphemeralResponse ephemeralResponse3 = new Rewards.EphemeralResponse();
						response.DeserializeInto(ephemeralResponse3);
						purchaseResults = ephemeralResponse3.rewards.loot;
						purchasesAvailable--;
						_initialWait = 0.5f;
						StartPurchaseDisplay();
						inPurchase = false;
					}, delegate(NetMsg.Response error)
					{
						TalreRia.PurchaseFailResponse purchaseFailResponse3 = new TalreRia.PurchaseFailResponse();
						JsonSerializable.Deserialize(purchaseFailResponse3, Json.Deserialize(error.rawRequest.text) as IDictionary<string, object>);
						if (purchaseFailResponse3.ecode == 300)
						{
							string text = ((!Account.Instance.RmtEnabled()) ? LanguageManager.Get("DilithiumShortageBetaMessage") : "Out of Dilithium! Get more?");
							ConfirmationPopupPanel.Build().TTitle("DilithiumShortage").Message(text)
								.UseBigConfirm()
								.ConfirmText(LanguageManager.Get("Okay"))
								.OnConfirm(delegate
								{
									if (Account.Instance.RmtEnabled())
									{
										CurrencyStorePanel.OpenCurrency();
									}
								})
								.Show();
						}
						else
						{
							ConfirmationPopupPanel.Build().Title("Purchase Failed").TMessage("PurchaseFailureUnknown")
								.UseBigConfirm()
								.Show();
						}
						inPurchase = false;
					});
				}
				else
				{
					ConfirmationPopupPanel.Build().Title("Purchase Failed").TMessage("Don't know how to repurchase that")
						.UseBigConfirm()
						.Show();
					inPurchase = false;
				}
			}).Show();
		}
	}

	/// <summary>
	/// The callback is cleared before Close, so it runs only once. Without a callback, the store
	/// opens on its crew layout.
	/// </summary>
	private void OnContinue()
	{
		if (onContinue != null)
		{
			Action action = onContinue;
			onContinue = null;
			Close();
			action();
		}
		else
		{
			StoreFront.OpenLayout("crew");
			Close();
		}
	}

	/// <summary>
	/// True only for an item bundle whose cost is in the premium currency.
	/// </summary>
	private bool IsStandardPack()
	{
		if (stuffType == "item_bundle" && purchaseCost != null && purchaseCost.Currency == Cost.CurrencyTypeEnum.Premium)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Keeps the maximum across repurchases, because only OnEnter and OnExit reset it. Crew
	/// rarities 2, 4 and 3 leave 4.
	/// </summary>
	private void UpdateStdBestCrewRarity()
	{
		if (purchaseResults == null)
		{
			return;
		}
		foreach (Reward purchaseResult in purchaseResults)
		{
			if (purchaseResult.type == Reward.Type.crew && purchaseResult.rarity > _stdBestCrewRarity)
			{
				_stdBestCrewRarity = purchaseResult.rarity;
			}
		}
	}
}
