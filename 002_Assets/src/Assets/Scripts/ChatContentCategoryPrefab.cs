/*
 * A chat channel tab that shows its title and the count of new chats in its channel, redrawn
 * whenever the notification service reports a change. Cleanup and destruction both remove that
 * listener.
 */
using TalreRia;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ChatContentCategoryPrefab : MonoBehaviour
{
	public Button categoryButton;
	public TextMeshProUGUI chatCategoryTitle;
	public NotificationIcon categoryNotification;
	public GameObject selectedObj;
	public string chatChannel;
	public string chatType;

	public void Set(ChatInfo info)
	{
		chatChannel = info.channel;
		chatType = info.chatType;
		chatCategoryTitle.text = info.title;
		Notification.instance.AddChatCountChangedListener(UpdateCount);
		UpdateCount();
	}

	public void SetSelected(bool selected)
	{
		selectedObj.SetActive(selected);
	}

	public void Cleanup()
	{
		categoryButton.onClick.RemoveAllListeners();
		// The notification service may already be gone at teardown, hence the exists check.
		if (Notification.exists)
		{
			Notification.instance.RemoveChatCountChangedListener(UpdateCount);
		}
	}

	private void OnDestroy()
	{
		if (Notification.exists)
		{
			Notification.instance.RemoveChatCountChangedListener(UpdateCount);
		}
	}

	private void UpdateCount()
	{
		categoryNotification.SetCount(Notification.instance.NewChatsCount(chatChannel));
	}
}
