/*
 * Card for a battle opponent. It is filled either from a PvP opponent, which also shows a rank and
 * is exposed through Opponent, or from a quest opponent, which clears both. SetInternal does the
 * shared work: it hides the card for a null opponent. Otherwise it sets images, names, level, five
 * battle stats, rarity, the info button and the action slots. Fields that are null-checked are
 * left untouched when unassigned.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PvpOpponentItem : MonoBehaviour {
    public WebSprite shipImg;
    public TextMeshProUGUI shipName;
    public TextMeshProUGUI shipLevel;

    public WebSprite avatarImg;
    public TextMeshProUGUI playerName;
    public TextMeshProUGUI playerLvl;
    public TextMeshProUGUI playerRank;

    public BuyButton btn;
    public Button infoButton;
    public RarityDisplay rarityDisplay;

    public BattleStat shieldStat;
    public BattleStat hullStat;
    public BattleStat attackStat;
    public BattleStat accuracyStat;
    public BattleStat evasionStat;

    public ShipBattleActionDisplay[] battleActions;

    Pvp.Opponent _opponent;

    public Pvp.Opponent Opponent { get { return _opponent; } }

    public void SetPvp(Pvp.Opponent opponent) {
        this._opponent = opponent;
        SetInternal(opponent);
        if (opponent != null && playerRank != null) {
            // Rank 0 or below shows Unranked; otherwise the rank fills the first placeholder of
            // RankNumber and the second gets an empty string.
            playerRank.text = opponent.rank > 0
                ? string.Format(LanguageManager.Get("RankNumber"), opponent.rank, string.Empty)
                : LanguageManager.Get("Unranked");
        }
    }

    public void SetQuest(ShipBattle.OpponentInfo opponent) {
        // Cleared so Opponent returns null for quest opponents.
        this._opponent = null;
        SetInternal(opponent);
        if (opponent != null && playerRank != null) {
            playerRank.text = null;
        }
    }

    private void SetInternal(ShipBattle.OpponentInfo opponent) {
        // A null opponent deactivates the whole card, and the images are still cleared below.
        this.gameObject.SetActive(opponent != null);
        if (opponent != null) {
            shipImg.ImageRef = opponent.shipIcon;

            if (avatarImg != null) {
                avatarImg.ImageRef = opponent.icon;
            }

            if (shipName != null) {
                shipName.text = opponent.shipName;
            }

            // The stored level is shown one higher: shipLevel 4 displays as Level 5.
            shipLevel.text = $"{LanguageManager.Get("Level")} {opponent.shipLevel + 1}";

            if (playerName != null) {
                playerName.text = opponent.name;
            }

            shieldStat.Set(BattleStat.StatType.Shields, opponent.shields, false, false);
            hullStat.Set(BattleStat.StatType.Hull, opponent.hull, false, false);
            attackStat.Set(BattleStat.StatType.Attack, opponent.attack, true, true);
            accuracyStat.Set(BattleStat.StatType.Accuracy, opponent.accuracy, true, true);
            evasionStat.Set(BattleStat.StatType.Evasion, opponent.evasion, true, true);

            rarityDisplay.SetRarity(opponent.rarity, opponent.rarity);

            if (infoButton != null) {
                // Old listeners are removed first so a reused card opens info only for the latest
                // opponent.
                infoButton.onClick.RemoveAllListeners();
                infoButton.onClick.AddListener(() => ItemInfoPopup.ShowOpponent(opponent, false));
            }

            if (battleActions != null) {
                var actions = opponent.actions;
                // Null actions count as zero; 2 actions with 4 displays fills two and hides the
                // other two.
                var curActionCount = Mathf.Min(actions != null ? actions.Length : 0, battleActions.Length);
                for (int i = 0; i < curActionCount; i++) {
                    var actionDisplay = battleActions[i];
                    actionDisplay.gameObject.SetActive(true);
                    actionDisplay.Set(actions[i], true, opponent);
                }

                for (int i = curActionCount; i < battleActions.Length; i++) {
                    battleActions[i].gameObject.SetActive(false);
                }
            }
        } else {
            shipImg.ImageRef = null;
            if (avatarImg != null) {
                avatarImg.ImageRef = null;
            }
        }
    }
}
