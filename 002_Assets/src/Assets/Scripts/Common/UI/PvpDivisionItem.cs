/*
 * Row for one PvP division showing its name, description, tier colour and icon, rank, unlock state
 * and predicted reward. Set detaches from the previous division's RankChanged and RewardsChanged
 * events before subscribing to the new one. It also sends rank or rewards requests when they are
 * stale or missing. Those events re-run the text and reward updates, and the two buttons open the
 * match panel or leaderboard for the stored division.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class PvpDivisionItem : MonoBehaviour {
    public TextMeshProUGUI nameText;
    public TextMeshProUGUI descriptionText;
    public TextMeshProUGUI rankText;
    public TextMeshProUGUI rewardText;
    public Image tierBorder;
    public WebSprite tierIcon;
    public Image lockIcon;

    public Button opponentsButton;
    public Button leaderboardButton;

    public ItemDisplay reward;

    public Animation anim;

    Pvp.Division _division;

    void Start() {
        opponentsButton.onClick.AddListener(OnOpponentsClick);
        leaderboardButton.onClick.AddListener(OnLeaderboardClick);
    }

    public void Set(Pvp.Division division) {
        if (_division != null) {
            // Unsubscribing first stops a reused row from reacting to a division it no longer
            // shows.
            _division.RewardsChanged -= UpdateRewardDisplay;
            _division.RankChanged -= OnRankRanged;
        }

        _division = division;
        if (_division != null) {
            if (nameText != null) {
                nameText.text = _division.name;
            }

            if (descriptionText != null) {
                descriptionText.text = _division.description;
            }

            tierBorder.color = division.GetDivisionColor();
            tierIcon.ImageRef = division.GetDivisionImage();

            UpdateRankText();
            _division.RankChanged += OnRankRanged;
            // The fetched rank is handled through the RankChanged subscription made just above.
            if (_division.IsRankStale) {
                FetchRank();
            }

            // The unlock animation plays once; clearing the flag means later Set calls use the
            // usable-ships check instead.
            if (_division.recentlyUnlocked)
            {
                anim.Play();
                _division.recentlyUnlocked = false;
                opponentsButton.interactable = true;
                descriptionText.color = UIConfig.UIColor.White;
                lockIcon.gameObject.SetActive(false);
            }
            else
            {
                var character = Account.Instance.character;
                bool canUse = _division.CanUseAny(character.ships);
                opponentsButton.interactable = canUse;
                lockIcon.gameObject.SetActive(!canUse);
                descriptionText.color = canUse ? UIConfig.UIColor.White : UIConfig.UIColor.RedIncomplete;
            }

            UpdateRewardDisplay();
            // RewardsChanged is subscribed and a rewards request sent only while tiers are
            // missing.
            if (_division.CurrentRewardTiers() == null) {
                _division.RewardsChanged += UpdateRewardDisplay;
                PvpMessages.Rewards(_division.id, null, ErrorPanel.DoStandardError);
            }
        }
    }

    void FetchRank() { PvpMessages.PlayerRank(_division.id, null, ErrorPanel.DoStandardError); }

    void OnRankRanged() {
        UpdateRankText();
        UpdateRewardDisplay();
    }

    void UpdateRankText() {
        if (rankText != null) {
            rankText.text = _division.RankDescription();
        }
    }

    void UpdateRewardDisplay() {
        if (reward == null) {
            return;
        }

        // The reward stays hidden until both tiers and the player's rank are known.
        if ((_division.CurrentRewardTiers() == null) || (_division.CurrentRewardTiers().Length == 0) ||
            !_division.HasFetchedRank) {
            reward.gameObject.SetActive(false);
            return;
        }

        // A rank of 0 or below counts as int.MaxValue, the worst possible rank, in the tier
        // comparison.
        int rank = _division.rank > 0 ? _division.rank : int.MaxValue;
        int size = _division.SizeForRewardCalculation();

        var tiers = _division.CurrentRewardTiers();
        // The first tier whose predicted cutoff for this division size is at least the rank wins;
        // rank 12 against cutoffs 1, 10, 50 picks the third tier.
        for (var i = 0; i < tiers.Length; i++) {
            var tier = tiers[i];
            if (rank <= tier.PredictedRank(size)) {
                rewardText.text = LanguageManager.Get("pvpDivisionReward");
                reward.gameObject.SetActive(true);
                if (tier.rewards.Length > 0) {
                    reward.Set(tier.rewards[0]);
                }

                return;
            }
        }

        // When no tier is reached, the last tier's first reward is shown under the aspirational
        // label.
        rewardText.text = LanguageManager.Get("pvpAspirationalReward");
        var lastTier = tiers[tiers.Length - 1];
        reward.gameObject.SetActive(true);
        if (lastTier.rewards.Length > 0) {
            reward.Set(lastTier.rewards[0]);
        }
    }

    void OnLeaderboardClick() { PvpDivisionsPanel.OpenLeaderboard(_division); }

    void OnOpponentsClick() { PVPMatchPanel.Open(_division); }
}
