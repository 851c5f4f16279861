using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
///     Displays the user's daily logins
/// </summary>
public class DailyRewardsPanel : UIPanel
{
	public TextMeshProUGUI title;
	public TextMeshProUGUI statusText;
	public TextMeshProUGUI vipText;
	public Button closeBtn;

	public RectTransform dailyRewardItemDisplayRoot;
	public DailyRewardItem dailyRewardItemPrefab;
	public DailyRewardItem todaysRewardItem;
	public Button claimBtn;

	public override UIMgr.LayerNames Layer { get { return UIMgr.LayerNames.Panel; } }

	private Action _closeAction;


	public static void OpenWith(Action closeAction = null)
	{
		UIMgr.Instance.EnsurePanel<DailyRewardsPanel>(panel =>
		{
			panel._closeAction = closeAction;
			panel.Open();
		});
	}

	private void Start()
	{
		closeBtn.onClick.AddListener(OnClose);
		claimBtn.onClick.AddListener(OnClaimClick);
	}


	protected override void OnEnter()
	{
		base.OnEnter();

		HUD hud = UIMgr.Instance.FindPanel<HUD>();

		// Show the player's Merits instead of the player info
		hud.topHudBar.showPlayerInfo = false;
		hud.topHudBar.showMerits = true;
		hud.topHudBar.UpdateVisibility();

		vipText.text = Account.Instance.vipLevel.ToString();

		Account.Instance.character.DailyRewardsStateChanged += OnDailyRewardStateChanged;

		UpdateStatusText();
		PopulateRewardList();

		// Enable the claim button if they have not claimed yet.
		claimBtn.interactable = Account.Instance.character.CanClaimTodaysDailyReward();
	}

	protected override void OnExit()
	{
		HUD hud = UIMgr.Instance.FindPanel<HUD>();

		hud.topHudBar.showPlayerInfo = true;
		hud.topHudBar.showMerits = false;
		hud.topHudBar.UpdateVisibility();

		dailyRewardItemDisplayRoot.ClearChildren();

		Account.Instance.character.DailyRewardsStateChanged -= OnDailyRewardStateChanged;

		_closeAction = null;
	}

	private void OnClose()
	{
		// Cached before Close because OnExit clears _closeAction; reading the field afterwards
		// would always find null.
		Action cachedClose = _closeAction;

		Close();

		if (cachedClose != null)
		{
			cachedClose.Invoke();
		}
	}


	public void OnClaimClick()
	{
		// Input stays locked until OnClaimSuccess or the standard error handler unlocks it.
		UIMgr.Instance.IsUILocked = true;
		DailyRewardsMessages.ClaimToday(OnClaimSuccess, ErrorPanel.DoStandardErrorUnlockUI);
	}

	private void OnClaimSuccess(NetMsg.Response response)
	{
		UIMgr.Instance.IsUILocked = false;
		// Stays off after a successful claim. OnEnter checks CanClaimTodaysDailyReward again the
		// next time the panel opens.
		claimBtn.interactable = false;

		Rewards.EphemeralResponse ephemeralResponse = new Rewards.EphemeralResponse();
		response.DeserializeInto(ephemeralResponse);

		// Only the first loot entry is shown; an empty loot list throws.
		ItemInfoPopup.ShowReward(ephemeralResponse.rewards.loot[0]);

		Account.Instance.character.DispatchClaimedDailyReward();
	}

	private void OnDailyRewardStateChanged()
	{
		PopulateRewardList();
	}

	private void UpdateStatusText()
	{
		statusText.SetTextLocalized("dailyrewardsSubtitle");

		Game.Season.Manager manager = Account.Instance.character.seasonManager;
		if (manager.IsSeasonEnabled())
		{
			DailyRewardsState state = Account.Instance.character.dailyRewardsState;
			if (state.seasonPointsPerDay > 0)
			{
				statusText.text += " " + LanguageManager.Get("DailyRewardsSeasonPointsPerDay", state.seasonPointsPerDay);
			}
		}
	}

	private void PopulateRewardList()
	{
		DailyRewardsState state = Account.Instance.character.dailyRewardsState;

		// Clear children
		dailyRewardItemDisplayRoot.ClearChildren();

		// This value only gets used if at the end of the rewards, otherwise it gets overwritten from within the loop.
		bool claimed = true;

		DailyRewardItem btn = null;

		// Populate all reward items.
		for (int index = 0; index < state.rewardDays.Length; index++)
		{
			DailyRewardsState.RewardDay state_reward = state.rewardDays[index];

			claimed = false;

			// Days before nextRewardDayIndex are already claimed. Each one overwrites the featured
			// item, so it ends on the last claimed day unless the claimable day below replaces it.
			if (state.nextRewardDayIndex > index)
			{
				claimed = true;
				todaysRewardItem.Set(state_reward.rewardPreviews[0], claimed);
			}

			UnityEngine.Events.UnityAction todaysRewardAction = null;

			//just to make it explicit, the only way the item can be claimed is:
			//if today is the first unclaimed time somebody
			//has logged on this week (nextRewardDayIndex == index), and
			//the client doesn't think it's been claimed yet, (!claimed)
			//and can claim the reward according to account logic (CanClaimTodaysDailyReward())
			if (Account.Instance.character.dailyRewardsState.nextRewardDayIndex == index && !claimed && Account.Instance.character.CanClaimTodaysDailyReward())
			{
				todaysRewardAction = OnClaimClick;
				todaysRewardItem.Set(state_reward.rewardPreviews[0], claimed);
			}

			if (state_reward != null && state_reward.rewardPreviews != null)
			{
				DailyRewardItem item = Instantiate(dailyRewardItemPrefab);
				item.transform.SetParent(dailyRewardItemDisplayRoot);
				item.transform.Reset();

				if (todaysRewardAction != null)
				{
					item.Set(state_reward.rewardPreviews[0], claimed, true);
					btn = item;
				}
				else
				{
					item.Set(state_reward.rewardPreviews[0], claimed);
				}

				if (state_reward.doubleAtVip > 0)
				{
					item.SetVip(state_reward.doubleAtVip);
				}
			}
		}

		// Snaps only when today's reward is claimable; otherwise the list keeps its current
		// position.
		if (btn != null)
		{
			SnapTo(btn.GetComponent<RectTransform>());
		}
	}

	public void SnapTo(RectTransform target)
	{
		// Forces a layout pass so freshly instantiated items have current positions before they
		// are read.
		Canvas.ForceUpdateCanvases();

		Vector2 a = (Vector2) dailyRewardItemDisplayRoot.transform.InverseTransformPoint(dailyRewardItemDisplayRoot.transform.position);
		Vector2 b = (Vector2) dailyRewardItemDisplayRoot.transform.InverseTransformPoint(target.transform.position);

		// a is the root's own origin and b the target, both in root space. Example: a target at y
		// -450 gives y = 0 - (-450) - 100 = 350. x is always reset to 0.
		Vector2 newpos = new Vector2(0, a.y - b.y - 100);

		dailyRewardItemDisplayRoot.anchoredPosition = newpos;
	}
}
