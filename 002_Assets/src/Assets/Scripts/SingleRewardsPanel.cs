/*
 * Shows one reward's name in a panel on the popup layer. The panel closes itself after
 * autoCloseDelay seconds, or sooner when the close button is pressed. Set supplies the reward and
 * a ConflictChallengeResult, and when the panel exits it calls that result's Outtro and drops the
 * reference.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using TMPro;
using DG.Tweening;

public class SingleRewardsPanel : UIPanel
{
    public TextMeshProUGUI rewardName;
    public Image itemImage;
    public Image itemBg;
    public Button closeBtn;
    public Image glowEffect;
    public GameObject itemHolder;
    public GameObject rewardsHolder;
    public CanvasGroup rewardGroup;

    public float autoCloseDelay;

    private Reward reward;
    private ConflictChallengeResult callOnClose;

    public override UIMgr.LayerNames Layer
    {
        get { return UIMgr.LayerNames.Popup; }
    }

    private void Start()
    {
        closeBtn.onClick.AddListener(() => Close());
    }

    protected override void OnEnter()
    {
        base.OnEnter();
        // The auto-close timer starts fresh each time the panel is entered, using the delay value
        // at that moment.
        StartCoroutine(CloseSelf());
    }

    protected override void OnShow()
    {
        base.OnShow();
    }

    IEnumerator CloseSelf()
    {
        yield return new WaitForSeconds(autoCloseDelay);
        Close();
    }

    protected override void OnExit()
    {
        base.OnExit();
        // The reference is cleared right after the call, so Outtro runs only once for each Set.
        if (callOnClose != null)
        {
            callOnClose.Outtro();
            callOnClose = null;
        }
    }

    public void Set(Reward rewardObj, ConflictChallengeResult onClosePanel)
    {
        reward = rewardObj;
        // rewardObj must not be null, because its name is read at once.
        rewardName.text = reward.name;
        callOnClose = onClosePanel;
    }
}
