using System;
using System.Collections.Generic;
using UnityEngine.UI;

public class ConfirmationScanningPopupPanel : UIPanel
{
	public RewardScrollView rewardScrollView;
	public Button confirmBtn;
	public Button videoBtn;

	Action _onWatchVideo;

	public override UIMgr.LayerNames Layer
	{
		get { return UIMgr.LayerNames.Confirmations; }
	}

	// Shows what a scan found; the video button (a rewarded ad for one more scan) shows only when an ad is ready.
	public static void Open(List<Reward> loot, bool canServeVideo, Action onWatchVideo)
	{
		UIMgr.Instance.EnsurePanel<ConfirmationScanningPopupPanel>(panel =>
		{
			panel._onWatchVideo = onWatchVideo;
			panel.rewardScrollView.Reset();
			panel.rewardScrollView.Set(loot == null ? new Reward[0] : loot.ToArray(), true, true);
			panel.videoBtn.gameObject.SetActive(canServeVideo && onWatchVideo != null);
			panel.Open();
		});
	}

	protected override void Awake()
	{
		base.Awake();
		confirmBtn.onClick.AddListener(Close);
		videoBtn.onClick.AddListener(OnVideoClick);
	}

	void OnVideoClick()
	{
		Action onWatchVideo = _onWatchVideo;
		Close();
		if (onWatchVideo != null)
		{
			onWatchVideo();
		}
	}
}
