/*
 * Fills one leaderboard row with the entry's rank followed by a period, the display name and the
 * score.
 */
using UnityEngine;

public class DisputeLeaderboardItem : MonoBehaviour
{
    public TMPro.TextMeshProUGUI rank;
    public TMPro.TextMeshProUGUI displayName;
    public TMPro.TextMeshProUGUI score;

    public void Init(Leaderboard.LeaderboardEntry entry)
    {
        rank.text = entry.rank.ToString() + ".";
        displayName.text = entry.displayName;
        score.text = entry.score.ToString();
    }
}
