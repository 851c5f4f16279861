/*
 * Runs the full-screen chat panel: entering it subscribes to game chat and shows a loading spinner
 * until chat history completes. HistoryCompleted then builds one button per chat channel, listens
 * for incoming chats and hides the spinner. Choosing a channel stores it in currentCategory and
 * currentChatType and redraws that channel's whole history. Incoming chats for the open channel
 * append only the new messages, while chats for other channels just notify the HUD. Sending uses
 * the stored channel and type, and OnExit removes the listeners, subscriptions and spawned items
 * that OnEnter and HistoryCompleted added.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using MiniJSON;
using GameNotification = TalreRia.Notification;

public class ChatPanel : UIPanel
{
    /// <summary>
    /// Sender details carried as JSON in a message's first messageParams entry, read through the
    /// keys "id", "display_name" and "crew_avatar".
    /// </summary>
    public class ChatMember : JsonSerializable.ISerializable
    {
        public int player_id = 0;
        public string displayName;
        public CrewAvatar crewAvatar;

        public void Serialize(JsonSerializable.IStreamSerializer s)
        {
            s.Serialize("id", ref player_id);
            s.Serialize("display_name", ref displayName);
            s.Serialize<CrewAvatar>("crew_avatar", ref crewAvatar);
        }
    }

    public CanvasGroup chatCategoryView;
    public CanvasGroup chatMessageView;
    public Button closeButton;
    public Button chatSendButton;
    public ChatContentCategoryPrefab contentCategoryItem;
    public ChatContentPlayerResponsePrefab playerResponseItem;
    public ChatContentTextItemPrefab incomingTextItem;
    public RectTransform categoryRoot;
    public RectTransform messageRoot;
    /// <summary>
    /// The selected channel and chat type; ViewChatContents, OnChatUpdate and SendChatMessage all
    /// read them, so they must be set before messages are shown or sent.
    /// </summary>
    public string currentCategory = null;
    public string currentChatType = null;
    public InputField chatMessageInput;
    public LoadingServerPrefab loadingPrefab;
    public TextMeshProUGUI chatLabelTxt;

    public override UIMgr.LayerNames Layer { get { return UIMgr.LayerNames.Fullscreen; } }

    /// <summary>
    /// Makes sure the panel exists, then opens it and loads the full history of the given channel.
    /// </summary>
    public static void OpenSpecificChat(TalreRia.ChatInfo info)
    {
        UIMgr.Instance.EnsurePanel<ChatPanel>(delegate (ChatPanel panel)
        {
            panel.Open();
            panel.ShowChat(info);
        });
    }

    /// <summary>
    /// Only the open channel is redrawn, and only with unread messages appended; a message on any
    /// other channel just tells the HUD.
    /// </summary>
    public void OnChatUpdate(MonoBehaviour owner, string channel, string chatType)
    {
        if (currentCategory == channel)
            ViewChatContents(channel, "unread");
        else
            UIMgr.Instance.FindPanel<HUD>().OnChatUpdated();
    }

    /// <summary>
    /// A status of "read" rebuilds the list from the channel's full history, and any other status
    /// appends just the new chats below what is already shown.
    /// </summary>
    public void ViewChatContents(string channel, string messageStatus)
    {
        //Clear the category's notification icon
        for (int i = 0; i < categoryRoot.childCount; ++i)
        {
            ChatContentCategoryPrefab catPrefab = categoryRoot.GetChild(i).GetComponentInChildren<ChatContentCategoryPrefab>();
            // This compares against currentCategory, not the channel argument, so only the
            // selected category's badge is reset to zero.
            if (catPrefab.chatChannel == currentCategory)            
                catPrefab.categoryNotification.SetCount(0);            
        }

        TalreRia.ChatMsg[] messages = messageStatus == "read" ? GameNotificationChat.Chat.GetAllChats(channel) : GameNotificationChat.Chat.GetNewChats(channel);

        //If we need to show all the messages, we clear everything and start from scratch
        if (messageStatus == "read")        
            messageRoot.ClearChildren();

        for (int i = 0; i < messages.Length; ++i)
        {
            // A message without params has no sender info to parse, so it is logged and skipped
            // rather than drawn.
            if (messages[i].messageParams != null && messages[i].messageParams.Length > 0)
            {
                ChatMember memberInfo = new ChatMember();
                var messageParams = MiniJSON.Json.Deserialize(messages[i].messageParams[0]) as IDictionary<string, object>;
                JsonSerializable.Deserialize(memberInfo, messageParams, JsonSerializable.ListMode.kMerge);

                // Messages whose source id matches the local account use the player response
                // layout without member info; all others get the parsed sender.
                if (messages[i].sourceDbid == Account.Instance.dbid)
                {
                    ChatContentPlayerResponsePrefab message = Instantiate(playerResponseItem);
                    message.Set(messages[i]);
                    message.transform.SetParent(messageRoot);
                    message.transform.Reset();
                }
                else
                {
                    ChatContentTextItemPrefab message = Instantiate(incomingTextItem);
                    message.Set(messages[i], memberInfo);
                    message.transform.SetParent(messageRoot);
                    message.transform.Reset();
                }
            }
            else
            {
                Debug.LogError("ChatMsg: ERROR with chat message. No member information provided!");
            }
        }
    }

    void ShowChat(TalreRia.ChatInfo info)
    {
        currentCategory = info.channel;
        currentChatType = info.chatType;
        ViewChatContents(info.channel, "read");
    }

    /// <summary>
    /// Rebuilds the category buttons from the current chat list; each button's click listener
    /// captures its own item, since categoryItem is declared inside the loop.
    /// </summary>
    void PopulateCategories()
    {       
        categoryRoot.ClearChildren();

        List<TalreRia.ChatInfo> chatList = GameNotificationChat.Chat.GetChatList();

        for ( int i = 0; i < chatList.Count; ++i )
        {
            ChatContentCategoryPrefab categoryItem = Instantiate(contentCategoryItem);
            categoryItem.Set(chatList[i]);
            categoryItem.transform.SetParent(categoryRoot);
            categoryItem.transform.Reset();

            categoryItem.categoryButton.onClick.AddListener(() =>
            {
                SetMessageView(categoryItem);
            });

            // An item is auto-selected if it matches the stored channel, or, when none is stored,
            // if its type is a game chat; when several match, each is selected in turn and the
            // last one stays selected.
            if( chatList[i].channel == currentCategory ||
                ( string.IsNullOrEmpty(currentCategory) && GameNotification.instance.IsGameChat(categoryItem.chatType) ) )
            {
                SetMessageView(categoryItem);
            }
        }

        chatList.Clear();
    }

    /// <summary>
    /// Highlights only the chosen category, updates the optional title label, then stores the
    /// channel and type before loading the full history.
    /// </summary>
    void SetMessageView(ChatContentCategoryPrefab categoryItem)
    {
        if(chatLabelTxt != null)
            chatLabelTxt.text = categoryItem.chatCategoryTitle.text;

        for(int i = 0; i < categoryRoot.childCount; ++i)
        {
            ChatContentCategoryPrefab childItem = categoryRoot.GetChild(i).GetComponentInChildren<ChatContentCategoryPrefab>();
            childItem.SetSelected(childItem == categoryItem);
        }

        messageRoot.ClearChildren();

        currentCategory =  categoryItem.chatChannel;
        currentChatType = categoryItem.chatType;
        ViewChatContents(categoryItem.chatChannel, "read");
    }

    /// <summary>
    /// An empty string is ignored; otherwise the field is cleared even when EnsureCharacterName
    /// fails and nothing is sent.
    /// </summary>
    void SendChatMessage(string inputMessage)
    {
        if(inputMessage != string.Empty)
        {
            if( Account.Instance.character.EnsureCharacterName(this) )
            {
                var message = inputMessage;                
                var chatChannel = currentCategory;
                var chatType = currentChatType;
                GameNotificationChat.Chat.SendChat(chatChannel, chatType, message, 0);
            }
                        
            chatMessageInput.text = string.Empty;
        }   
    }

    /// <summary>
    /// A result of "DBENGINE.GAME" leaves the panel loading; any other result finishes setup, so
    /// the chat listener is only added once history is in.
    /// </summary>
    void HistoryCompleted(string result)
    {
        if (result != "DBENGINE.GAME")
        {
            PopulateCategories();
            GameNotification.instance.AddChatReceivedListener(OnChatUpdate);
            loadingPrefab.Stop();
            loadingPrefab.gameObject.SetActive(false);
        }
    }

    #region panel overrides

    protected override void OnEnter()
    {
        base.OnEnter();
        
        GameNotification.instance.AddHistoryCompleteListener(HistoryCompleted);
        GameNotification.instance.SubscribeToGameChat();

        //Start the loading screen
        loadingPrefab.gameObject.SetActive(true);
        loadingPrefab.Play(true, true, null);

        // Resetting to empty makes PopulateCategories fall back to the first game chat category.
        currentCategory = string.Empty;
        currentChatType = string.Empty;

        InputField.SubmitEvent sendMessage = new InputField.SubmitEvent();
        sendMessage.AddListener(SendChatMessage);

        // onEndEdit fires whenever editing ends, so both that and the send button route the
        // field's text through SendChatMessage.
        chatMessageInput.onEndEdit = sendMessage;
        chatSendButton.onClick.AddListener(() => SendChatMessage(chatMessageInput.text));

        closeButton.onClick.AddListener(() =>
        {
            UIMgr.Instance.TogglePanel(GetType());
        });
    }

    /// <summary>
    /// Each category item gets Cleanup before the children are destroyed, and the chat listener and
    /// subscription are dropped so a closed panel gets no updates.
    /// </summary>
    protected override void OnExit()
    {
        GameNotification.instance.RemoveHistoryCompleteListener(HistoryCompleted);

        for(int i = 0; i < categoryRoot.childCount; ++i)
        {
            ChatContentCategoryPrefab catPrefab = categoryRoot.GetChild(i).GetComponentInChildren<ChatContentCategoryPrefab>();
            catPrefab.Cleanup();
        }

        GameNotification.instance.UnsubscribeFromGameChat();
        GameNotification.instance.RemoveChatReceivedListener(OnChatUpdate);
        chatSendButton.onClick.RemoveAllListeners();
        closeButton.onClick.RemoveAllListeners();

        categoryRoot.ClearChildren();        
        messageRoot.ClearChildren();
        base.OnExit();
    }

    #endregion
}
