/*
 * Shows one friend in a friends list. Set fills in the name, avatar and online or last-seen status
 * from a Friend.Player and wires the inspect button. It keeps the database id for unfriending and
 * the player id for inspecting. ToggleFriendRemoval shows or hides the remove button and attaches
 * its click handler only while the button is shown. A click sends an unfriend request, and on
 * success this entry destroys its own game object.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class FriendListItemPrefab : MonoBehaviour {
	
    public WebSprite playerImg;
    public TextMeshProUGUI playerName;
    public TextMeshProUGUI lastSeenText;
    /// <summary>
    /// Database id sent with the unfriend request, kept apart from _playerID, which is used only
    /// for inspection.
    /// </summary>
    long playerDBID;
    /// <summary>
    /// InspectPlayer skips the server request when this is -1.
    /// </summary>
    int _playerID;
    public bool isOnline;
    public Button removeFriendBtn;
    public CanvasGroup removeBtnCanvas;
    public Button inspectionBtn;
    
    private void RemoveFriend() {
        FriendMessages.Unfriend(playerDBID, delegate {
            // The entry is removed only after the server confirms; on failure the standard error
            // handler runs and the entry stays.
            GameObject.DestroyObject(gameObject); // remove self from UI
        }, ErrorPanel.DoStandardErrorUnlockUI);
    }

    public void ToggleFriendRemoval() {
        // A fully transparent canvas group counts as hidden, so the first toggle shows the button
        // and attaches RemoveFriend. The next toggle hides it and drops all listeners, so a hidden
        // button cannot unfriend.
        if (removeBtnCanvas.alpha == 0) {
            removeBtnCanvas.SetVisible(true);
            removeFriendBtn.onClick.AddListener(RemoveFriend);
        } else {
            removeBtnCanvas.SetVisible(false);
            removeFriendBtn.onClick.RemoveAllListeners();
        }
    }

    private void InspectPlayer() {
        if (_playerID != -1) {
            // On success the response's "player" field is deserialized into a fresh PlayerPublic,
            // which is shown in the inspector panel; errors are ignored.
            LoginMessages.PlayerInspect(_playerID, success => {
                PlayerPublic player = new PlayerPublic();
                success.DeserializeInto("player", player);
                PlayerInspectorPanel.Open(player);
            }, error => {
            });
        }
    }


    public void Set(Friend.Player player) {
        inspectionBtn.onClick.AddListener(InspectPlayer);
        playerName.text = player.displayName;
        isOnline = player.isOnline;
        playerDBID = player.dbid;
        _playerID = player.playerId;

        if (player.crewAvatar != null) {
            playerImg.ImageRef = player.crewAvatar.icon;
        }

        // last seen/heartbeat stuff
        if (isOnline) {
            // update color of the friend's name in the Friends List
            playerName.color = UIConfig.UIColor.Blue;
            lastSeenText.color = UIConfig.UIColor.GreenComplete;
            lastSeenText.text = LanguageManager.Get("Online");
        } else {
            playerName.color = UIConfig.UIColor.Gray;
            lastSeenText.color = UIConfig.UIColor.Gray;
            lastSeenText.text = LastSeen(player.heartbeat);
        }
    }

    private string LastSeen(long heartbeat) {
        // A heartbeat of zero or less is treated as never seen and shows the plain offline label.
        // Otherwise the time since the heartbeat is formatted as a relative phrase and inserted
        // into the localized LastSeen template.
        if (heartbeat <= 0) {
            return LanguageManager.Get("Offline");
        } else {
            string timeAgo = TalreRia.TimeUtil.FormatTimeAgo(TalreRia.TimeUtil.TimeSinceHeartbeat(heartbeat));
            return string.Format(LanguageManager.Get("LastSeen"), timeAgo);
        }
    }

}
