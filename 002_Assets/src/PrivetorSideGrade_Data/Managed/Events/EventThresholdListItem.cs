/*
 * Shows one threshold reward row: its point requirement, its rewards, and a status found by
 * comparing those points with the owner's claimed and current victory points.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EventThresholdListItem : MonoBehaviour
{
    public GameObject itemRoot;
    public RewardScrollView rewardItems;
    public CanvasGroup claimedGroup;
    public TextMeshProUGUI statusText;
    public TextMeshProUGUI pointsText;
    public WebSprite icon;
    public Image bgImage;
    public CanvasGroup bgCanvas;

    const string BUNDLE_NAME = "atlas_stt_icons_info";
    static readonly ImageRef CLAIMED = new ImageRef("checkmark_full_icon", BUNDLE_NAME);
    static readonly ImageRef COMPLETED = new ImageRef("exclamation_icon", BUNDLE_NAME);
    
    public void Set(ThresholdRewardOwner currentEvent, GameEvent.ThresholdReward threshold)
    {
        pointsText.text = threshold.points.ToString();
        // Checked from claimed down. For example, with 300 claimed and 500 earned, a 250 threshold
        // is claimed, 400 is complete, and 600 is in progress.
        if (threshold.points <= currentEvent.ClaimedVictoryPoints)
        {
            ClaimedStatus();
        }
        else if (threshold.points <= currentEvent.VictoryPoints)
        {
            CompleteStatus();
        }
        else
        {
            InprogressStatus();
        }

        rewardItems.Set(threshold.rewards, false);
    }

    void InprogressStatus()
    {
        statusText.text = LanguageManager.Get("InProgress");
        // In progress hides the claimed group and leaves the icon as it was.
        claimedGroup.alpha = 0;
    }

    void CompleteStatus()
    {
        claimedGroup.alpha = 1;
        statusText.text = LanguageManager.Get("CompleteShuttle");
        icon.ImageRef = COMPLETED;
    }

    void ClaimedStatus()
    {
        claimedGroup.alpha = 1;
        statusText.text = LanguageManager.Get("claimed");
        icon.ImageRef = CLAIMED;
    }
}
