/*
 * Shows one daily activity as a reusable list row. Bind attaches it to a DailyActivity and its
 * list source, subscribes to the activity's Changed and Deleted events and calls SetupUI, which
 * fills in texts, buttons, rewards and progress. SetDisabled hides the claim button, the action
 * button and the claimed group, and then one of them is shown again. A change plays a claim
 * animation and redraws the row. A deletion collapses the row and asks the source to drop the
 * activity.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using JalvoLio.Uogd;
using DG.Tweening;
using Coroutine = System.Collections.IEnumerator;
using Game.UI;

namespace Game.Activities {
  using Configuration = Configuration;

  public class ActivityDisplay : MonoBehaviour {
    [SerializeField]
    protected WebSprite icon;
    [SerializeField]
    protected TextMeshProUGUI description;
    [SerializeField]
    protected TextMeshProUGUI status;
    [SerializeField]
    protected Slider progressBar;
    [SerializeField]
    protected ItemDisplay reward;
    [SerializeField]
    protected ItemDisplay seasonPointsReward;
    [SerializeField]
    protected Button actionBtn;
    [SerializeField]
    protected Button _claimButton;
    [SerializeField]
    protected CanvasGroup claimedGroup;
    [SerializeField]
    protected Image claimedImg;
    [SerializeField]
    protected CanvasGroup canvasGroup;
    [SerializeField]
    protected Image bgImg;
    [SerializeField]
    protected Material[] rarityMaterials;
    [SerializeField]
    protected WebSprite _slotArt;

    protected IActivityListSource _parent;
    protected DailyActivity _activity;

    protected virtual void Start() {
      actionBtn.onClick.AddListener(OnActionClick);
      _claimButton.onClick.AddListener(OnClaimClick);
      _slotArt.ImageRef = new ImageRef("daily_activities/activities_default");
    }

    void OnDisable() { Cleanup(); }

    /// <summary>
    /// Runs on disable and at the start of Bind. A reused row therefore gets back full visibility
    /// and scale after a delete animation, and it stops listening to its old activity before it
    /// takes a new one.
    /// </summary>
    protected virtual void Cleanup() {
      canvasGroup.SetVisible(true);
      transform.localScale = Vector3.one;

      if (_activity == null) { return; }

      _activity.Changed -= OnActivityChanged;
      _activity.Deleted -= OnActivityDeleted;

      _parent = null;
      _activity = null;
    }

    public void Bind(IActivityListSource parent, DailyActivity activity) {
      Cleanup();

      _parent = parent;
      _activity = activity;

      _activity.Changed += OnActivityChanged;
      _activity.Deleted += OnActivityDeleted;

      SetupUI();
    }

    protected virtual void SetupUI() {
      icon.ImageRef = _activity.icon;
      description.text = _activity.description;
      status.text = _activity.status;

      SetButtonOrClaim();
      SetRewards();
      SetProgress();
      SetRarity(_activity.rarity);
    }

    /// <summary>
    /// A claimable activity always gets the claim button. Otherwise an activity with rewards left
    /// gets the action button, and one with no rewards is shown as claimed.
    /// </summary>
    protected virtual void SetButtonOrClaim() {
      if (_activity.Claimable()) {
        SetClaimable();
      } else if (_activity.HasRewards) {
        SetInProgress();
      }
      else {
        SetClaimed();
      }
    }

    protected void SetClaimed() {
      SetDisabled();
      claimedGroup.gameObject.SetActive(true);
    }

    protected void SetInProgress() {
      SetDisabled();
      actionBtn.gameObject.SetActive(true);
      // A zero-length fade restores full alpha at once, undoing the fade-out that AnimateClaimed
      // leaves on the button.
      actionBtn.image.DOFade(1f, 0.0f);
      actionBtn.transform.localScale = Vector3.one;
    }

    protected void SetClaimable() {
      SetDisabled();
      _claimButton.gameObject.SetActive(true);
    }

    protected void SetDisabled() {
      _claimButton.gameObject.SetActive(false);
      actionBtn.gameObject.SetActive(false);
      claimedGroup.gameObject.SetActive(false);
    }

    protected virtual void SetRewards() {
      if (_activity.HasRewards) {
        reward.gameObject.SetActive(true);
        reward.Set(_activity.rewards[0], true, null);
      } else {
        reward.gameObject.SetActive(false);
      }
      ToggleSeasonPointsReward();
    }

    protected virtual void SetProgress() {
      progressBar.gameObject.SetActive(true);
      progressBar.value = _activity.NormalizedProgress;
    }

    /// <summary>
    /// Needs at least two rewards and seasons enabled. For example, two rewards with seasons off
    /// leave this slot hidden.
    /// </summary>
    private void ToggleSeasonPointsReward() {
      var seasonManager = Account.Instance.character.seasonManager;
      var seasonEnabled = seasonManager.IsSeasonEnabled();
      if (_activity.rewards.Length > 1 && seasonEnabled) {
        seasonPointsReward.Set(_activity.rewards[1], true, null);
        seasonPointsReward.gameObject.SetActive(true);
      } else {
        seasonPointsReward.gameObject.SetActive(false);
      }
    }

    /// <summary>
    /// CurrentView is read before Close so the callback can reopen the activities panel on that
    /// same view after navigating to the activity's area.
    /// </summary>
    protected virtual void OnActionClick() {
      var currentView = _parent.Panel.CurrentView;
      _parent.Panel.Close();
      NavigationHelper.NavigateToArea(_activity.area, () => {
        ActivitiesPanel.OpenTo(currentView, false);
      });
    }

    void OnClaimClick() {
      if (_activity.Claimable()) {
        Claim();
      }
    }

    /// <summary>
    /// The UI stays locked until the server answers, and both callbacks unlock it.
    /// </summary>
    protected virtual void Claim() {
      UIMgr.Instance.IsUILocked = true;
      DailyActivityMessages.Complete(_activity.id, UIMgr.UnlockUIOnResponse, ErrorPanel.DoStandardErrorUnlockUI);
    }

    protected void ToggleClaimed(bool val) {
      claimedGroup.SetVisible(val);
      claimedGroup.gameObject.SetActive(val);
    }

    public void ShowButton() {
      ToggleClaimed(false);
      actionBtn.gameObject.SetActive(true);
      actionBtn.image.DOFade(1f, 0.01f);
      actionBtn.transform.localScale = Vector3.one;
    }

    public void ShowClaimed() {
      ToggleClaimed(true);
      actionBtn.image.DOFade(0f, 0.01f);
      actionBtn.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
      actionBtn.gameObject.SetActive(false);
    }

    /// <summary>
    /// Plays the claimed animation, then resets the bar to zero and fills it to the current
    /// progress in half a second. The reward swap is joined to that fill and runs alongside it:
    /// each reward fades out, takes its new value and fades back in. On completion SetupUI redraws
    /// the row.
    /// </summary>
    protected Sequence BuildClaimSequence() {
      var seq = DOTween.Sequence();
      seq.Append(AnimateClaimed());

      progressBar.value = 0;
      seq.Append(progressBar.DOValue(_activity.NormalizedProgress, .5F));

      if (_activity.HasRewards) {
        var animUnlockReward = DOTween.Sequence();
        animUnlockReward.Append(reward.itemCanvas.DOVisible(false, .5f).OnComplete(() => {
          reward.Set(_activity.rewards[0], true, null);
        }));

        var seasonManager = Account.Instance.character.seasonManager;
        var seasonEnabled = seasonManager.IsSeasonEnabled();
        if (_activity.rewards.Length > 1 && seasonEnabled) {
          animUnlockReward.Append(seasonPointsReward.itemCanvas
                .DOVisible(false, .5f)
                .OnComplete(() => seasonPointsReward.Set(_activity.rewards[1], true, null)));
        }

        animUnlockReward.Append(reward.itemCanvas.DOVisible(true, .5f));
        if (_activity.rewards.Length > 1 && seasonEnabled) {
          animUnlockReward.Append(seasonPointsReward.itemCanvas.DOVisible(true, .5f));
        }
        seq.Join(animUnlockReward);
      }
      seq.OnComplete(() => {
        SetupUI();
      });

      return seq;
    }
		
    /// <summary>
    /// An activity whose min_level now exceeds the character's level is removed instead of
    /// animated, for example min_level 10 with a level 8 character. The built sequence is not kept
    /// and plays by itself under DOTween's default autoplay.
    /// </summary>
    protected virtual void OnActivityChanged() {
      if (_activity.min_level > Account.Instance.character.level) {
        OnActivityDeleted();
        return;
      }

      BuildClaimSequence();
    }

    /// <summary>
    /// Fades the row out over one second while squashing it to a tenth of its height in half a
    /// second. The source removes the activity only when all of this finishes.
    /// </summary>
    protected void OnActivityDeleted() {
      var seq = DOTween.Sequence();
      seq.Append(AnimateClaimed());
      seq.Join(canvasGroup.DOVisible(false, 1));
      seq.Join(transform.DOScaleY(.1f, .5f));
      seq.OnComplete(() => {
        _parent.RemoveActivity(_activity);
      });
    }

    protected void SetBackgroundArt(ImageRef img) {
      if (img == null) { return; }
      _slotArt.ImageRef = img;
    }

    /// <summary>
    /// The button's shrink and fade run together, and the end of the fade reapplies
    /// SetButtonOrClaim for the updated activity. The claimed group and claimed image follow after
    /// delays of 0.25 s and 0.3 s.
    /// </summary>
    private Sequence AnimateClaimed() {
      var seq = DOTween.Sequence();
      seq.Append(actionBtn.transform.DOScale(.01f, .2f).SetEase(Ease.InBack));
      seq.Join(actionBtn.image.DOFade(0, .2f).SetEase(Ease.InBack).OnComplete(SetButtonOrClaim));
      seq.Join(claimedGroup.DOFade(1, .5f).SetDelay(.25f));
      seq.Join(claimedImg.DOColor(UIConfig.UIColor.OrangeHighlight, .5f).SetDelay(.3f));
      seq.Join(claimedImg.transform.DOScale(1f, .5f).SetDelay(.3f).SetEase(Ease.OutBack));

      return seq;
    }

    public void SetRarity(int r) {
      if (r >= rarityMaterials.Length || r < 0) { return; }
    }
  }
}
