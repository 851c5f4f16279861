/*
 * Fills name, message, time and avatar from the chat and member, and sets the inspect button to
 * load that player's public profile and open the inspector.
 */
using TalreRia;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// a chat message from another player, who can be inspected from it
public class ChatContentTextItemPrefab : MonoBehaviour
{
	public TextMeshProUGUI nameTxt;
	public TextMeshProUGUI messageTxt;
	public TextMeshProUGUI timeTxt;
	public WebSprite avatarImg;
	public Button inspectBtn;

	private int _playerId;

	public void Set(ChatMsg chat, ChatPanel.ChatMember member)
	{
		_playerId = member.player_id;
		// Falls back to the chat's own display name when the member has none.
		nameTxt.text = string.IsNullOrEmpty(member.displayName) ? chat.DisplayName() : member.displayName;
		messageTxt.text = chat.message;
		timeTxt.text = chat.TimeReceivedStr();
		if (member.crewAvatar != null)
		{
			avatarImg.ImageRef = member.crewAvatar.icon;
		}
		inspectBtn.onClick.RemoveAllListeners();
		inspectBtn.onClick.AddListener(InspectPlayer);
	}

	private void InspectPlayer()
	{
		// A zero or negative player id is ignored, so no request is made.
		if (_playerId <= 0)
		{
			return;
		}
		UIMgr.Instance.IsUILocked = true;
		LoginMessages.PlayerInspect(_playerId, response =>
		{
			UIMgr.Instance.IsUILocked = false;
			PlayerPublic player = new PlayerPublic();
			response.DeserializeInto("player", player);
			PlayerInspectorPanel.Open(player);
		}, ErrorPanel.DoStandardErrorUnlockUI);
	}
}
