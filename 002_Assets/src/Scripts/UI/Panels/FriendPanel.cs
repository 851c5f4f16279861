/*
 * Full-screen panel that lists the player's friends and received friend-invite mail, and lets the
 * player add friends or switch the list into removal mode. OnEnter wires the buttons, subscribes
 * to the account's OnFriendsLoaded event and asks the server for the friend list. Inside this
 * panel, both lists are redrawn from that event, because the GetFriends callbacks are empty.
 * OnExit undoes the wiring and the subscription so that entering again does not stack handlers.
 * The add-friend popup adds its own button listeners when it opens and removes them when it
 * closes.
 */
using TalreRia;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FriendPanel : UIPanel
{
    public TextMeshProUGUI playerName;
    public TextMeshProUGUI onlineFriendCount;

    public Button addButton;
    public Button removeButton;
    public Button closeButton;
    public Button backButton;

    public CanvasGroup friendRequestGroup;
    public RectTransform friendRequestRoot;
    public FriendRequestItemPrefab friendRequestPrefab;

    public CanvasGroup friendListGroup;
    public RectTransform friendListRoot;
    public FriendListItemPrefab friendItemPrefab;
    
    public CanvasGroup addFriendPopupGroup;
    public CanvasGroup addFriendResponseGroup;
    public Button addFriendSendBtn;
    public Button addFriendCloseBtn;
    public InputField addFriendInputField;
    public TextMeshProUGUI addFriendResponseText;

    public override UIMgr.LayerNames Layer
    {
        get { return UIMgr.LayerNames.Fullscreen; }
    }

    /// <summary>
    /// Handler for OnFriendsLoaded; it refreshes both the incoming requests and the friend list.
    /// </summary>
    void OnFriendUpdated()
    {
        DisplayFriendRequests();
        DisplayFriends();
    }

    public void DisplayFriendRequests()
    {
        // The request section starts hidden and is shown again only if the server returns at least
        // one invite.
        friendRequestGroup.SetVisible(false);
        friendRequestGroup.gameObject.SetActive(false);
        // Fetches received mailbox messages of the friend-invite type; failures go to the standard
        // error panel, which also unlocks the UI.
        MailboxMessages.ListWithBody(
            "received",
            "SOCIAL.FRIEND.INVITE",
            0,
            100,
            response =>
            {
                var arg = new Mailbox.ListBodyResponse();
                response.DeserializeInto(arg);

                if (arg.msgs.Count != 0)
                {
                    friendRequestGroup.gameObject.SetActive(true);
                    // Old request rows are cleared only in this non-empty branch; when there are
                    // no invites the section stays hidden instead.
                    friendRequestRoot.ClearChildren();
                    friendRequestGroup.SetVisible(true);
                }

                for (int i = 0; i < arg.msgs.Count; i++)
                {
                    Mailbox.MessageDetails msg = arg.msgs[i];

                    FriendRequestItemPrefab newFriendRequestItem = Instantiate(friendRequestPrefab);
                    newFriendRequestItem.Set(msg);

                    newFriendRequestItem.transform.SetParent(friendRequestRoot);
                    newFriendRequestItem.transform.Reset();
                }
            },
            ErrorPanel.DoStandardErrorUnlockUI);
    }

    public void DisplayFriends()
    {
        friendListRoot.ClearChildren();
        Friend.Summary friendInfo = Account.Instance.friendInfo;
        // The counter reads online over total, for example "3/10".
        onlineFriendCount.text = friendInfo.friendsOnline.Count + "/" + friendInfo.friends.Count;
        for (int index = 0; index < friendInfo.friends.Count; index++)
        {
            FriendListItemPrefab friendListItemPrefab = Instantiate(friendItemPrefab);
            friendListItemPrefab.Set(friendInfo.friends[index]);
        
            friendListItemPrefab.transform.SetParent(friendListRoot);
            friendListItemPrefab.transform.Reset();
        }
    }

    void SendFriendRequest()
    {
        if (!string.IsNullOrEmpty(addFriendInputField.text))
        {
            long id;
            // Input that parses as a whole number is sent as a numeric id; any other text is sent
            // through the string overload.
            bool success = long.TryParse(addFriendInputField.text, out id);
            if (success)
            {
                FriendMessages.InviteFriend(
                    id,
                    response =>
                    {
                        // On success the input is cleared and a green confirmation replaces any
                        // earlier message.
                        addFriendInputField.text = string.Empty;
                        addFriendResponseText.text = LanguageManager.Get("FriendRequestSent");
                        addFriendResponseText.color = UIConfig.UIColor.GreenComplete;
                        addFriendResponseGroup.SetVisible(true);
                    },
                    error => { HandleErrors(error, "Friend Request"); });
            }
            else
            {
                FriendMessages.InviteFriend(
                    addFriendInputField.text,
                    response =>
                    {
                        addFriendInputField.text = string.Empty;
                        addFriendResponseText.text = LanguageManager.Get("FriendRequestSent");
                        addFriendResponseText.color = UIConfig.UIColor.GreenComplete;
                        addFriendResponseGroup.SetVisible(true);
                    },
                    error => { HandleErrors(error, "Friend Request"); });
            }
        }
        else
        {
            // With empty input no request is sent, and a red warning is shown instead.
            addFriendResponseText.text = LanguageManager.Get("FriendEnterTextWarning");
            addFriendResponseText.color = UIConfig.UIColor.RedIncomplete;
            addFriendResponseGroup.SetVisible(true);
        }
    }

    void HandleErrors(NetMsg.Response errorResponse, string title)
    {
        // Unlocks the UI before showing the error so the error panel can be dismissed.
        UIMgr.Instance.IsUILocked = false;
        var errors = ErrorHandlingUtil.ParseResponseErrors(errorResponse, "error");
        ErrorPanel.DoStandardError(title, errors, null, null);
    }

    void CloseFriendPopup()
    {
        // Removes the listeners that AddFriend attached, so the next time the popup opens it
        // starts without handlers.
        addFriendPopupGroup.SetVisible(false);
        addFriendSendBtn.onClick.RemoveAllListeners();
        addFriendCloseBtn.onClick.RemoveAllListeners();
    }

    void AddFriend()
    {
        // The popup opens only when EnsureCharacterName returns true.
        if (Account.Instance.character.EnsureCharacterName(this))
        {
            addFriendPopupGroup.SetVisible(true);
            addFriendCloseBtn.onClick.AddListener(CloseFriendPopup);
            addFriendSendBtn.onClick.AddListener(SendFriendRequest);
        }
    }

    void RemoveFriend()
    {
        // Toggles removal mode on every friend row currently under the list root; rows added later
        // are not affected.
        FriendListItemPrefab[] friendItems = friendListRoot.GetComponentsInChildren<FriendListItemPrefab>();
        for (int i = 0; i < friendItems.Length; i++)
        {
            FriendListItemPrefab friendItem = friendItems[i];
            friendItem.ToggleFriendRemoval();
        }
    }

    protected override void OnEnter()
    {
        base.OnEnter();
        closeButton.onClick.AddListener(Close);
        // Back closes this panel and then opens the menu panel.
        backButton.onClick.AddListener(()=> { Close(); UIMgr.Instance.GotoPanel(typeof(MenuPanel)); });
        Account.Instance.friendInfo.OnFriendsLoaded += OnFriendUpdated;
        addButton.onClick.AddListener(AddFriend);
        removeButton.onClick.AddListener(RemoveFriend);
        FriendMessages.GetFriends(
            success =>
            {
                
            },
            error =>
            {
                
            });
    }

    protected override void OnExit()
    {
        base.OnExit();
        // Listeners are removed here because OnEnter adds them again on each entry.
        backButton.onClick.RemoveAllListeners();
        closeButton.onClick.RemoveAllListeners();
        addButton.onClick.RemoveAllListeners();
        removeButton.onClick.RemoveAllListeners();

        friendListRoot.ClearChildren();
        friendRequestRoot.ClearChildren();
        Account.Instance.friendInfo.OnFriendsLoaded -= OnFriendUpdated;
    }

    void Start()
    {
        // Clears any rows left in the scene so that only server data is ever shown.
        friendListRoot.ClearChildren();
        friendRequestRoot.ClearChildren();
    }
}
