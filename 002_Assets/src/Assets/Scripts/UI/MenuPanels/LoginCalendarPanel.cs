/*
 * Displays one login calendar day: its reward preview, claimed and claimable markers, and an
 * optional VIP badge. Set must run before SetVip, because Set hides the badge and stores the
 * claimed flag SetVip reads.
 */
using UnityEngine;
using DG.Tweening;

public class DailyRewardItem : MonoBehaviour {
	public ItemDisplay rewardPreview;
	public GameObject claimedCheck;
	public GameObject claimBackground;
	public GameObject overlayAlreadyClaimed;
	public Animation currentSelectionAnim;
	public Animation doubleRewardAnim;

	public GameObject vipObject;
	public TMPro.TextMeshProUGUI vipLevelTxt;
	public GameObject vipCheck;

	bool _claimed;

	public void Set(Reward reward, bool claimed, bool claimable = false)
	{
		rewardPreview.Set(reward);
		claimedCheck.SetActive(claimed);
		overlayAlreadyClaimed.SetActive(claimed);
		ShowAsClaimable(claimable);
		vipObject.SetActive(false);
		_claimed = claimed;
	}

	/// <summary>
	/// Claimed days keep the badge hidden. A required level above the account's VIP level shows the
	/// number dimmed to half alpha; otherwise a check appears and the double-reward animation
	/// plays.
	/// </summary>
	public void SetVip(int vipLevel)
	{
		vipLevelTxt.text = vipLevel.ToString();
		vipObject.SetActive(!_claimed);

		if(vipLevel > Account.Instance.vipLevel)
		{
			vipCheck.SetActive(false);
			vipLevelTxt.gameObject.SetActive(true);
			vipObject.GetComponent<CanvasGroup>().alpha = 0.5f;
		}
		else
		{
			vipCheck.SetActive(true);
			doubleRewardAnim.Play();
		}
	}

	void ShowAsClaimable(bool isClaimable)
	{
		claimBackground.SetActive(isClaimable);

		if(isClaimable)
		{
			currentSelectionAnim.Play();
		}
	}
}
