/*
 * Fills one leaderboard bracket row: a title built from the bracket's rank range, a color and icon
 * for the row, and its reward list. The player's own bracket gets the player color and image.
 * Otherwise, rows whose index is within lbRankSprites take that index's sprite and color, and
 * later rows fall back to gray text and no icon.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class EventRankedRewardsPrefab : MonoBehaviour
{
    public TextMeshProUGUI rankedTitle;

    public GameObject itemRoot;
    public RewardScrollView rewardItems;

    public Image rankColor;
    public Image rankImage;
    public Sprite playerImage;

    public Sprite[] lbRankSprites;

    /// <summary>
    /// Per-place title colors, picked by the same row index as lbRankSprites.
    /// </summary>
    Color[] lbRankColors = new Color[]
    {
        UIConfig.UIColor.HighlightYellow,
        UIConfig.UIColor.HighlightOrange,
        UIConfig.UIColor.DefaultOrange,
        UIConfig.UIColor.BlueDeep
    };

    Color lbPlayerColor = UIConfig.UIColor.White;
    Color lbDefaultTextColor = UIConfig.UIColor.Gray;

    public void Set(GameEvent.RankBracket bracket, int index, int playerRank)
    {
        // A one-rank bracket uses the singular text. A last of -1 uses the default text with only
        // first. Anything else shows a first-to-last range, e.g. 4 to 10.
        if (bracket.first == bracket.last)
        {
            rankedTitle.text = LanguageManager.Get("GameEventRankRewardSingular", bracket.first);
        }
        else if (bracket.last == -1)
        {
            rankedTitle.text = LanguageManager.Get("GameEventRankRewardDefault", bracket.first);
        }
        else
        {
            rankedTitle.text = LanguageManager.Get("GameEventRankRewardRange", bracket.first, bracket.last);
        }

        // The player check comes first, so the player's bracket is highlighted even in a top row.
        if (bracket.ContainsRank(playerRank))
        {
            rankedTitle.color = lbPlayerColor;
        }
        else if (index < lbRankSprites.Length)
        {
            rankedTitle.color = lbRankColors[index];
        }
        else
        {
            rankedTitle.color = lbDefaultTextColor;
        }

        if (bracket.ContainsRank(playerRank))
        {
            rankImage.sprite = playerImage;
        }
        else if (index < lbRankSprites.Length)
        {
            rankImage.sprite = lbRankSprites[index];
            rankImage.gameObject.SetActive(true);
        }
        else
        {
            rankImage.gameObject.SetActive(false);
        }

        rewardItems.Set(bracket.rewards, false);
    }
}
