using SimpleJSON;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EventRankListitem : MonoBehaviour, 
    VirtualList.IViewFor<Leaderboard.LeaderboardEntry>,
    VirtualList.IViewFor<Leaderboard.SquadronLeaderboardEntry>
{
    public TMPro.TextMeshProUGUI rank;
    public Image listImage;
    public Color playerColor;
    public Color defaultColor;

    public CrewAvatarDisplay avatar;
    public Button avatarButton;
    public TMPro.TextMeshProUGUI playerLevel;
    public TMPro.TextMeshProUGUI playerName;

    public Image fleetImage;
    public TMPro.TextMeshProUGUI fleetName;

    public TMPro.TextMeshProUGUI eventPointsTxt;
    public Image eventPointIcon;

    public ItemDisplay itemDisplay;

    /// <summary>
    /// Set only for player rows; InspectPlayer returns early while it is null.
    /// </summary>
    Leaderboard.LeaderboardEntry _entry;

    void Start() {
        if (avatarButton != null) {
            avatarButton.onClick.AddListener(InspectPlayer);
        }
    }

    /// <summary>
    /// Indexed directly by rank: ranks 0 to 2 get these colours in order. For example, rank 1 uses
    /// Orange, and rank 3 or higher falls to the default colour.
    /// </summary>
    Color[] lbRankColors = {
        UIConfig.UIColor.HighlightOrange,
        UIConfig.UIColor.Orange,
        UIConfig.UIColor.DefaultOrange
    };
    Color lbPlayerColor = UIConfig.UIColor.BlueHighlight;
    Color lbDefaultColor = new Color(0.3764706f,0.05490196f,0.61960787f,0.39215687f);

    public void Set(Leaderboard.SquadronLeaderboardEntry entry) {
        // Cleared because this row may earlier have shown a player entry; squadron rows are not
        // inspectable.
        _entry = null;

        if (entry != null) {
            if (rank != null) {
                rank.text = entry.rank.ToString();
            }

            if (playerName != null) {
                playerName.text = entry.name;
            }

            if (eventPointsTxt != null) {
                eventPointsTxt.text = entry.score.ToString();
            }

            if (avatar != null) {
                // Squadron rows have no portrait, so the avatar is hidden; Set for a player entry
                // turns it back on.
                avatar.gameObject.SetActive(false);
            }

            // The own-squadron check comes first, so it wins over a top-rank colour.
            if (entry.squad_id == Account.Instance.GetSquadId()) {
                listImage.color =  lbPlayerColor;
            } else if (entry.rank < lbRankColors.Length) {
                listImage.color = lbRankColors[entry.rank];
            } else {
                listImage.color = lbDefaultColor;
            }
        }
    }

    public void Set(Leaderboard.LeaderboardEntry entry) {
        _entry = entry;
        
        if (entry != null) {
            if (rank != null) {
                rank.text = entry.rank.ToString();
            }
            
            if (playerLevel != null) {
                playerLevel.text = entry.level.ToString();
            }

            if (playerName != null) {
                playerName.text = entry.displayName;
            }

            if (eventPointsTxt != null) {
                eventPointsTxt.text = entry.score.ToString();
            }

            if (avatar != null)
            {
                avatar.gameObject.SetActive(true);
            }
            
            if (avatar != null && avatar.portrait != null) {
                avatar.portrait.ImageRef = entry.image;
            }
            
            // Let the player's entry stand out
            if (entry.dbid == Account.Instance.dbid) {
                listImage.color = lbPlayerColor;
            } else if (entry.rank < lbRankColors.Length) {
                listImage.color = lbRankColors[entry.rank];
            } else {
                listImage.color = lbDefaultColor;
            }

        } else { // Not in the lb
            // Placeholder for a viewer with no leaderboard entry: an unranked label, blank level
            // and name, zero points and no portrait.
            if (rank != null) {
                rank.text = LanguageManager.Get("Unranked");
            }
               
            if (playerLevel != null) {
                playerLevel.text = string.Empty;
            }

            if (playerName != null) {
                playerName.text = string.Empty;
            }

            if (eventPointsTxt != null) {
                eventPointsTxt.text = "0";
            }

            if (avatar != null && avatar.portrait != null) {
                avatar.portrait.ImageRef = null;
            }
            listImage.color = lbDefaultColor;
        }
    }

	public void SetRewardIcon(ImageRef imageRef, int count, UnityEngine.Events.UnityAction rewardCallback) {
		itemDisplay.imgReward.ImageRef = imageRef;
		itemDisplay.txtAmount.text = count.ToString();
		itemDisplay.btn.onClick.AddListener(rewardCallback);
	}

    void InspectPlayer() {
        // Nothing happens for squadron rows or placeholders (null entry), a player id of -1, or
        // the viewer's own id.
        if (_entry == null || _entry.playerId == -1 || _entry.playerId == Account.Instance.id) {
            return;
        }
        
        UIMgr.Instance.IsUILocked = true;
        // The UI stays locked until the reply arrives; the error handler unlocks it on failure.
        LoginMessages.PlayerInspect(_entry.playerId, (NetMsg.Response success) => {
            UIMgr.Instance.IsUILocked = false;
            var player = new PlayerPublic();
            // Only the "player" field of the reply is read into the public profile.
            success.DeserializeInto("player", player);
            PlayerInspectorPanel.Open(player);
        }, ErrorPanel.DoStandardErrorUnlockUI);
    }
}
