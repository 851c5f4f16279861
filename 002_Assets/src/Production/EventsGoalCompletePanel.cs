/*
 * Fullscreen panel for a reached event goal, showing the current phase's splash image and one
 * reward. Open does nothing for a null event or reward; otherwise it stores them with an optional
 * follow-up before opening. Both buttons route to OnClose, which runs the follow-up after closing.
 */
using System;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using TMPro;

public class EventsGoalCompletePanel : UIPanel
{
	public override UIMgr.LayerNames Layer { get { return UIMgr.LayerNames.Fullscreen; } }

	public Button closeBtn;
	public Button continueBtn;
	
	public WebSprite phaseSplashImage;
	public ItemDisplay oneRewardItem;

	private GameEvent _gameEvent;
	private GameEvent.ThresholdReward _reward;
	private Action _resumer;

	void Start()
	{
		closeBtn.onClick.AddListener(OnClose);
		continueBtn.onClick.AddListener(OnClose);
	}

	public static void Open(GameEvent gameEvent, GameEvent.ThresholdReward reward, Action resumer = null)
	{
		if (gameEvent == null || reward == null) {
			return;
		}

		UIMgr.Instance.EnsurePanel<EventsGoalCompletePanel>((EventsGoalCompletePanel panel) => {
			panel._gameEvent = gameEvent;
			panel._reward = reward;
			panel._resumer = resumer;
			panel.Open();
		});
	}

	private void OnClose()
	{
		// Copied before Close because OnExit sets _resumer to null.
		Action resume = _resumer;
		Close();
		if (resume != null)
			resume();
	}

	protected override void OnEnter()
	{
		GameEvent.Phase phase = _gameEvent.CurrentPhase();
		phaseSplashImage.ImageRef = phase.splash_image;
		
		var rewardMap = new System.Collections.Generic.Dictionary<Reward, int>();
		var flattenedRewards = Reward.FlattenAndSort(_reward.rewards, ref rewardMap);
		
		// Only the first flattened and sorted entry is shown, even when the goal grants several
		// rewards.
		Reward reward = flattenedRewards[0];
		oneRewardItem.Set(reward, true);
	}

	protected override void OnExit()
	{
	    _gameEvent = null;
		_reward = null;
		_resumer = null;
	}
}
