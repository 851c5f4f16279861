/*
 * Shows one pending friend request taken from a mailbox message. Set fills in the name, avatar and
 * sent time, and wires the accept, dismiss and avatar-inspect buttons. Accept and dismiss send the
 * mailbox message id to the server. On success, DestroyRequestItem asks the FriendPanel to redraw
 * both requests and friends, clears the listeners and avatar, then destroys this entry. The player
 * id is kept for inspection and stays -1 when the request carries no player record.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class FriendRequestItemPrefab : MonoBehaviour {

    public TextMeshProUGUI friendName;
    public CrewAvatarDisplay friendAvatar;
    public TextMeshProUGUI timeSent;
    public Button acceptButton;
    public Button dismissButton;
    /// <summary>
    /// Mailbox message id, so accepting and denying act on the message rather than on a player id.
    /// </summary>
    long requestMsgID;
    public CanvasGroup acceptedGroup;
    public CanvasGroup declinedGroup;
    public CanvasGroup buttonGroup;

    /// <summary>
    /// Stays -1 when no player record came with the request, and InspectPlayer then does nothing.
    /// </summary>
    int _playerId = -1;

    private void DestroyRequestItem() {
        // UPDATE REQUESTS AND FRIENDS ON DELETE
        FriendPanel friendPanel = UIMgr.Instance.FindPanel<FriendPanel>();
        // Both lists are redrawn because an accepted request also changes the friends list.
        friendPanel.DisplayFriendRequests();
        friendPanel.DisplayFriends();
        // Clear events and avatar
        acceptButton.onClick.RemoveAllListeners();
        dismissButton.onClick.RemoveAllListeners();
        friendAvatar.button.onClick.RemoveAllListeners();
        friendAvatar.crewAvatar = null;
        // Clean up friend object
        _playerId = -1;
        GameObject.DestroyObject(gameObject);
    }

    private void AcceptRequest() {
        MailboxMessages.Accept(requestMsgID, delegate(NetMsg.Response obj) {
            DestroyRequestItem();
        }, ErrorPanel.DoStandardErrorUnlockUI);
    }

    private void DismissRequest() {
        MailboxMessages.Deny(requestMsgID, delegate (NetMsg.Response obj) {
            DestroyRequestItem();
        }, ErrorPanel.DoStandardErrorUnlockUI);   
    }

    private void InspectPlayer() {
        if (_playerId != -1) {
            LoginMessages.PlayerInspect(_playerId, success => {
                PlayerPublic player = new PlayerPublic();
                success.DeserializeInto("player", player);
                PlayerInspectorPanel.Open(player);
            }, error => {
            });
        }
    }

    public void Set(Mailbox.MessageDetails requestItem) {
        if (requestItem.player != null) {
            friendName.text = requestItem.player.displayName;
            _playerId = requestItem.player.id;
            friendAvatar.crewAvatar = requestItem.player.crewAvatar;
        } else {
            // Without a player record only the sender's screen name is known, so the avatar stays
            // unset and the id stays -1.
            friendName.text = requestItem.fromScreenName;
        }

        requestMsgID = requestItem.msgId;
        // Set adds these listeners, and only DestroyRequestItem removes them.
        acceptButton.onClick.AddListener(AcceptRequest);
        dismissButton.onClick.AddListener(DismissRequest);
        friendAvatar.button.onClick.AddListener(InspectPlayer);

        // created timestamp
        string formatTime = TalreRia.TimeUtil.FormatTimeAgo(TalreRia.TimeUtil.TimeSinceEpoch(requestItem.created));
        timeSent.text = string.Format("Created {0}", formatTime);
    }
}
