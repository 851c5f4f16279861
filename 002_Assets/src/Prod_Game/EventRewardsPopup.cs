/*
 * Popup listing an event's threshold rewards and rank-bracket rewards in two virtual lists.
 * SetEvent has to run before the panel enters, since OnEnter reads _gameEvent directly. The
 * threshold source is set at once, the bracket source through a callback, and OnExit clears both
 * lists.
 */
using UnityEngine;
using UnityEngine.UI;

public class EventRewardsPopup : UIPanel
{
	public override UIMgr.LayerNames Layer { get { return UIMgr.LayerNames.PopupInner; } }

	public VirtualList.AbstractVirtualList rewardsListRoot;
	public EventRankedRewardsPrefab rankedRewardPrefab;
	public Button closeBtn;

	public VirtualList.AbstractVirtualList thresholdListRoot;

	private GameEvent _gameEvent;

	void Start()
	{
		closeBtn.onClick.AddListener(Close);
	}

	protected override void OnExit()
	{
		if (rewardsListRoot != null)
		{
			rewardsListRoot.Clear();
		}

		if (thresholdListRoot != null)
		{
			thresholdListRoot.Clear();
		}
	}

    public void SetEvent(GameEvent gameEvent)
    {
        _gameEvent = gameEvent;
    }

	protected override void OnEnter()
	{
		base.OnEnter();

		thresholdListRoot.SetSource(_gameEvent.CreateThresholdRewardSource());
		_gameEvent.CreateRankBracketSource((VirtualList.IListSource source) =>
		{
			rewardsListRoot.SetSource(source);
		});
	}
}
