/*
 * Shows the outcome of one conflict challenge as an overlay. Show fills the title, narrative,
 * score and the success, failure and critical groups, then fades in and plays a sound. Outtro
 * fades it out and then runs the completion callback once. On a critical success with loot, the
 * single-reward panel opens on top of it and is given this object.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ConflictChallengeResult : MonoBehaviour
{
	public CanvasGroup group;
	public Button btn;
	public TextMeshProUGUI titleText;
	public TextMeshProUGUI narrativeText;
	public TextMeshProUGUI scoreText;
	public CanvasGroup successGroup;
	public CanvasGroup failureGroup;
	public CanvasGroup criticalGroup;
	public ItemDisplay criticalReward;
	public AudioClip successClip;
	public AudioClip failureClip;
	public float fadeDuration = 0.3f;

	private Action _onComplete;
	/// <summary>
	/// True from Show until Outtro starts, so each Show gets only one Outtro.
	/// </summary>
	private bool _shown;
	private Tween _fade;

	private void Awake()
	{
		btn.onClick.AddListener(Outtro);
		// Hides the group at start unless Show has already run on it.
		if (!_shown)
		{
			group.SetVisible(false);
		}
	}

	public void Show(Conflict.ChallengeResult result, Action onComplete)
	{
		// Killing a fade-out that is still running stops its completion step, so it cannot hide
		// the new result or run the old callback; that old callback is then replaced without being
		// called.
		KillFade();
		_onComplete = onComplete;
		_shown = true;

		Conflict.Challenge challenge = result.GetChallenge();
		if (titleText != null)
		{
			titleText.text = challenge != null ? challenge.name : string.Empty;
		}
		narrativeText.text = result.text ?? string.Empty;
		if (scoreText != null)
		{
			// Shows competency over total difficulty, for example "12/20".
			scoreText.text = string.Format("{0}/{1}", result.competency, result.parent.GetTotalDifficulty(challenge));
		}
		if (successGroup != null)
		{
			successGroup.SetVisible(result.success);
		}
		if (failureGroup != null)
		{
			failureGroup.SetVisible(!result.success);
		}

		// Only the first loot item is shown, and only on a critical success.
		Reward reward = result.criticalSuccess && result.rewards != null && result.rewards.HasLoot() ? result.rewards.loot[0] : null;
		if (criticalGroup != null)
		{
			criticalGroup.SetVisible(result.criticalSuccess);
		}
		if (criticalReward != null)
		{
			criticalReward.gameObject.SetActive(reward != null);
			if (reward != null)
			{
				criticalReward.Set(reward, true);
			}
		}

		group.alpha = 0f;
		group.interactable = group.blocksRaycasts = true;
		_fade = group.DOFade(1f, fadeDuration);
		UISoundMgr.PlayClip(result.success ? successClip : failureClip);

		if (reward != null)
		{
			SingleRewardsPanel popup = UIMgr.Instance.FindPanel<SingleRewardsPanel>();
			if (popup != null)
			{
				popup.Set(reward, this);
				popup.Open();
			}
		}
	}

	// the result leaves when the player moves on, or when the critical reward shown over it closes
	public void Outtro()
	{
		if (!_shown)
		{
			return;
		}
		// Cleared before the fade starts, so more clicks or calls during the fade-out return at
		// once.
		_shown = false;
		KillFade();
		group.interactable = group.blocksRaycasts = false;
		_fade = group.DOFade(0f, fadeDuration);
		_fade.OnComplete(() =>
		{
			_fade = null;
			group.SetVisible(false);
			// The field is cleared before the callback runs, so it runs at most once, even if the
			// callback calls Show again.
			Action onComplete = _onComplete;
			_onComplete = null;
			if (onComplete != null)
			{
				onComplete();
			}
		});
	}

	private void KillFade()
	{
		if (_fade != null)
		{
			_fade.Kill();
			_fade = null;
		}
	}
}
