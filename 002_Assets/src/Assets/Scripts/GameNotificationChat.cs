/*
 * Chat for the game's screens goes through the shared TalreRia.Notification instance, reached
 * through a single lazily made GameNotificationChat. Update passes the signed-in account's dbid
 * and a fleet/squad key to RefreshChats, and the list and message getters hand back what
 * Notification returns. SendChat builds a chat dictionary from the signed-in character and account
 * and publishes it to the channel. A channel named "private." followed by a number sends that
 * number as the destination.
 */
using System;
using System.Collections.Generic;
using MiniJSON;
using TalreRia;

// The game's chat as its screens use it: what TalreRia.Notification keeps and polls, with the signed-in player as sender.
public class GameNotificationChat
{
	private const string PrivateChannelPrefix = "private.";

	private static GameNotificationChat sChat;

	public static GameNotificationChat Chat
	{
		// Made on first read and reused from then on.
		get { return sChat ?? (sChat = new GameNotificationChat()); }
	}

	public static TalreRia.Notification Notification
	{
		get { return TalreRia.Notification.instance; }
	}

	// follows the signed-in player's chats, and their fleet's and squad's when these change
	public void Update()
	{
		Account account = Account.Instance;
		// With a dbid of zero the refresh is skipped.
		if (account.dbid == 0)
		{
			return;
		}
		// The key joins fleet and squad ids with a slash, e.g. fleet 12 and squad 7 give "12/7".
		Notification.RefreshChats(account.dbid, account.GetFleetId() + "/" + account.GetSquadId());
	}

	public List<ChatInfo> GetChatList()
	{
		return Notification.GetChatList();
	}

	public ChatMsg[] GetAllChats(string channel)
	{
		return Notification.GetAllChats(channel);
	}

	public ChatMsg[] GetNewChats(string channel)
	{
		return Notification.GetNewChats(channel);
	}

	public void SendChat(string channel, string chatType, string message, int severity)
	{
		Account account = Account.Instance;
		Character character = account.character;
		// The sender dictionary is itself turned into a JSON string, with the avatar serialized
		// separately or left null.
		Dictionary<string, object> sender = new Dictionary<string, object>
		{
			{ "id", (long)character.id },
			{ "display_name", character.display_name },
			{ "crew_avatar", character.crewAvatar != null ? JsonSerializable.Serialize(character.crewAvatar) : null }
		};
		// timeSent is milliseconds since the Unix epoch in UTC, and destinationDbid is 0 unless
		// the channel is private.
		Dictionary<string, object> chat = new Dictionary<string, object>
		{
			{ "chatType", chatType },
			{ "message", message },
			{ "messageParams", new List<object> { Json.Serialize(sender) } },
			{ "sourceDbid", account.dbid },
			{ "sourceName", character.display_name },
			{ "destinationDbid", PrivatePartner(channel) },
			{ "severity", (long)severity },
			{ "timeSent", (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds }
		};
		// If publishing fails, a localized error panel is shown.
		Notification.PublishChat(channel, chat, () => ErrorPanel.DoStandardError(LanguageManager.Get("ErrorTitle"), LanguageManager.Get("ChatOpenErrorText")));
	}

	private static long PrivatePartner(string channel)
	{
		long dbid;
		// "private.4521" gives 4521, while "private.abc", "fleet" or null give 0.
		if (channel != null && channel.StartsWith(PrivateChannelPrefix) && long.TryParse(channel.Substring(PrivateChannelPrefix.Length), out dbid))
		{
			return dbid;
		}
		return 0L;
	}
}
