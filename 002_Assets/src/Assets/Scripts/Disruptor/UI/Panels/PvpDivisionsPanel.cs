/*
 * Full-screen PvP divisions panel that switches between a list of the character's divisions and a
 * ranking page driven by the PvpLeaderboard and PvpRewards widgets. OnEnter wires the buttons,
 * shows the main page, fills the division items and subscribes a once-a-second timer refresh, and
 * OnExit undoes each of these steps. The static OpenLeaderboard finds the panel instance and opens
 * both widgets for one division. The reward-schedule arrows move rewards.monthOffset within 0 to
 * MaxMonths() - 1, relabel the month and reopen the widgets so they read the new offset.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using TalreRia;
using Pvp;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class PvpDivisionsPanel : UIPanel
{
	public Button btnClose;
	public TextMeshProUGUI timerTitleTxt;
	public TextMeshProUGUI timerTxt;

	public PvpDivisionItem[] divisionItems;

	public Image tierIcon;
	public TextMeshProUGUI divisionTitle;

	public PvpLeaderboard leaderBoard;
	public PvpRewards rewards;

    [Header("Main Event Screen")]
    public GameObject mainEventScreen;

	[Header("Leaderboard")]
    public GameObject rankingPage;

	public Button backBtn;

	[Header("Reward Schedule")]
	public Button leftArrow;
	public Button rightArrow;
	public TextMeshProUGUI dateText;

	public override UIMgr.LayerNames Layer
	{
		get { return UIMgr.LayerNames.Fullscreen; }
	}

	private void Start()
	{
		// Labels the schedule with the current month and hides the left arrow, since offset 0 is
		// the lower bound of the range.
		SetDateTextForMonthOffset(0);
		leftArrow.gameObject.SetActive(false);
	}

	protected override void OnEnter()
	{
		btnClose.onClick.AddListener(Close);
		backBtn.onClick.AddListener(OpenMainDivisionsPage);
		// The arrows read rewards._division when clicked, which is the division the rewards widget
		// last opened.
		leftArrow.onClick.AddListener(delegate
			{
				ChangeRewardMonthAndReopenLeaderBoard(rewards._division, -1);
			});
		rightArrow.onClick.AddListener(delegate
			{
				ChangeRewardMonthAndReopenLeaderBoard(rewards._division, 1);
			});

		SetDivisionInfo();
		OpenMainDivisionsPage();

		PopulateDivisions();

		if (Notification.instance != null)
		{
			Notification.instance.EverySecond += UpdateDurationTime;
		}

		TutorialStateMachineManager.Instance.FireEvent(new Dictionary<string, string> { { "event", "pvp_divisons_open" } });
	}

	protected override void OnExit()
	{
		ClearDivisions();
		if (Notification.instance != null)
		{
			Notification.instance.EverySecond -= UpdateDurationTime;
		}

		tierIcon.gameObject.SetActive(false);
		backBtn.gameObject.SetActive(false);
		rankingPage.SetActive(false);
		mainEventScreen.SetActive(true);
		leaderBoard.Clear();
		rewards.Clear();
		btnClose.onClick.RemoveAllListeners();
		backBtn.onClick.RemoveAllListeners();
		leftArrow.onClick.RemoveAllListeners();
		rightArrow.onClick.RemoveAllListeners();
	}

	/// <summary>
	/// Looks up the live panel through UIMgr, so it can be called without a panel reference; both
	/// widgets read the division, and rewards also reads its current monthOffset.
	/// </summary>
	public static void OpenLeaderboard(Division division)
	{
		var panel = UIMgr.Instance.FindPanel<PvpDivisionsPanel>();
		panel.leaderBoard.Open(division);
		panel.rewards.Open(division);
		panel.rankingPage.SetActive(true);
		panel.mainEventScreen.SetActive(false);
	}

	private void ChangeRewardMonthAndReopenLeaderBoard(Division division, int shift)
	{
		// Clamps the shifted offset: with MaxMonths() 3, offset 2 plus 1 stays 2, so a click past
		// either end changes nothing and nothing is reopened.
		int newOffset = BoundInt(0, rewards.monthOffset + shift, division.MaxMonths() - 1);
		if (rewards.monthOffset != newOffset)
		{
			rewards.monthOffset = newOffset;
			SetDateTextForMonthOffset(rewards.monthOffset);
			ToggleArrows(division);
			// Reopening makes the rewards widget re-read its tiers for the new offset.
			OpenLeaderboard(division);
		}
	}

	private int BoundInt(int lower, int x, int upper)
	{
		return Math.Max(lower, Math.Min(x, upper));
	}

	private void ToggleArrows(Division division)
	{
		leftArrow.gameObject.SetActive(true);
		rightArrow.gameObject.SetActive(true);

		if (rewards.monthOffset == 0)
		{
			leftArrow.gameObject.SetActive(false);
		}
		if (rewards.monthOffset == division.MaxMonths() - 1)
		{
			rightArrow.gameObject.SetActive(false);
		}
	}

	private void SetDateTextForMonthOffset(int offset)
	{
		int fakeMonth = Account.Instance.character.fakePvpRewardMonth;
		int currentMonth = (fakeMonth != 0) ? fakeMonth : DateTime.Now.Month;
		// Wraps into 1..12: with current month 11 and offset 2, (10 + 2) % 12 + 1 gives 1,
		// January. A nonzero fakePvpRewardMonth replaces the real month.
		int monthIndex = ((currentMonth - 1 + offset) % 12 + 1);
		// A new DateTimeFormatInfo is culture-invariant, so month names do not follow the device
		// language.
		dateText.text = new DateTimeFormatInfo().GetMonthName(monthIndex);
	}

	private void SetDivisionInfo()
	{
		tierIcon.gameObject.SetActive(false);
		backBtn.gameObject.SetActive(false);
		divisionTitle.text = LanguageManager.Get("pvpDivisionSelectTitle");
	}

	private void ClearDivisions()
	{
		for (int i = 0; i < divisionItems.Length; i++)
		{
			var item = divisionItems[i];
			item.gameObject.SetActive(false);
			item.Set(null);
		}
	}

	private void PopulateDivisions()
	{
		var divisions = Account.Instance.character.pvpDivisions;
		// Shows one item per division up to the number of items; surplus items are hidden and
		// emptied, and divisions beyond the item count are not shown.
		int populated = Mathf.Min(divisionItems.Length, divisions.Count);
		for (int i = 0; i < populated; i++)
		{
			var item = divisionItems[i];
			item.gameObject.SetActive(true);
			item.Set(divisions[i]);
		}
		for (int i = populated; i < divisionItems.Length; i++)
		{
			var item = divisionItems[i];
			item.gameObject.SetActive(false);
			item.Set(null);
		}
	}

	private void OpenMainDivisionsPage()
	{
		leaderBoard.Clear();
		rewards.Clear();
		rankingPage.SetActive(false);
		mainEventScreen.SetActive(true);
		SetDivisionInfo();
	}

	protected void UpdateDurationTime()
	{
		// The timer text only updates while the timestamp is incomplete; once it is complete the
		// handler unsubscribes itself, leaving the last value shown.
		Timestamp changesAt = Account.Instance.character.pvpTimer.changesAt;
		if(changesAt.IsIncomplete)
		{
			timerTitleTxt.text = LanguageManager.Get("TimeRemaining");
			timerTxt.text = changesAt.FormatSecondsFromNow();
		}

		if(changesAt.IsComplete)
		{
			Notification.instance.EverySecond -= UpdateDurationTime;
		}
		
	}
}
