/*
 * Runs frame-driven timers and a polled chat client on one MonoBehaviour. Each Update raises the
 * once-a-second event, hands due in-game notes to their callbacks, and then starts a chat poll
 * when one is due. Local notifications sit in a separate static list that Reset leaves alone. Chat
 * messages and read marks change only through answers to chat/subscribe and chat/history and
 * through reads by callers. ChatRequest tags each request with the current session so that
 * ResetChats can drop late answers. No poll starts until RefreshChats or SubscribeToGameChat turns
 * chat on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using MiniJSON;
using UnityEngine;

namespace TalreRia
{
	public class Notification : SingletonMonoBehaviour<Notification, CreateOnRequest>
	{
		public delegate void InGameNotificationCB(string key, string message);

		/// <summary>
		/// fireAt is on the Time.realtimeSinceStartup clock, so Time.timeScale never delays a note.
		/// </summary>
		private class InGameNote
		{
			public string key;
			public string message;
			public float fireAt;
			public InGameNotificationCB callback;
		}

		private class LocalNote
		{
			public string noteId;
			public int trackingId;
			public string title;
			public string message;
			public DateTime fireAt;
			public Dictionary<string, string> customData;
		}

		// Quiet hours for local notifications that ask for them: none is shown before 9:00 or from 21:00 on.
		private const int FirstAllowedHour = 9;
		private const int LastAllowedHour = 21;

		/// <summary>
		/// Static, so it outlives the component and Reset; only the static local-notification
		/// methods touch it.
		/// </summary>
		private static readonly List<LocalNote> sLocalNotes = new List<LocalNote>();

		private readonly List<InGameNote> _inGameNotes = new List<InGameNote>();
		/// <summary>
		/// Realtime at which EverySecond may next fire.
		/// </summary>
		private float _nextSecond;

		/// <summary>
		/// Raised from Update at most once per frame, about once a second; Reset removes every
		/// subscriber.
		/// </summary>
		public event Action EverySecond;

		private void Update()
		{
			float now = Time.realtimeSinceStartup;
			if (now >= _nextSecond)
			{
				// The next tick counts from this frame, not from the missed deadline, so a slow
				// frame delays later ticks instead of firing several: a frame at 10.4 s past a
				// 10.0 s deadline sets the next tick to 11.4 s.
				_nextSecond = now + 1f;
				if (EverySecond != null)
				{
					EverySecond();
				}
			}

			// Due notes are gathered first, so a callback that schedules a note changes
			// _inGameNotes but not the list being walked; the new note fires on a later frame at
			// the earliest.
			List<InGameNote> due = _inGameNotes.FindAll(note => note.fireAt <= now);
			for (int i = 0; i < due.Count; ++i)
			{
				InGameNote note = due[i];
				_inGameNotes.Remove(note);
				if (note.callback != null)
				{
					note.callback(note.key, note.message);
				}
			}

			UpdateChats();
		}

		public void ScheduleInGameNotification(string key, string message, TimeSpan timeFromNow, InGameNotificationCB callback)
		{
			// Cancelling first keeps at most one note per key, so rescheduling a key replaces its
			// earlier time and callback.
			CancelInGameNotification(key);
			_inGameNotes.Add(new InGameNote
			{
				key = key,
				message = message,
				fireAt = Time.realtimeSinceStartup + (float)timeFromNow.TotalSeconds,
				callback = callback
			});
		}

		public void CancelInGameNotification(string key)
		{
			_inGameNotes.RemoveAll(note => note.key == key);
		}

		/// <summary>
		/// Drops in-game notes, EverySecond subscribers, all chat state and every chat listener.
		/// ResetChats also moves the session on, so chat requests still in flight end without
		/// callbacks.
		/// </summary>
		public void Reset()
		{
			_inGameNotes.Clear();
			EverySecond = null;
			ResetChats();
			_chatCountChangedListeners.Clear();
			_chatReceivedListeners.Clear();
			_historyCompleteListeners.Clear();
		}

		// the server has signed the player out (e.g. a failed anti-macro check): say why, then the game closes
		public void ShowForceLogoutMessage(string titleKey, string messageKey)
		{
			// Confirm and cancel both quit the application, so the popup never returns to the
			// game.
			ConfirmationPopupPanel.Build()
				.TTitle(titleKey)
				.TMessage(messageKey)
				.UseBigConfirm()
				.OnConfirm(Application.Quit)
				.OnCancel(Application.Quit)
				.Show();
		}

		public static void ScheduleLocalNotification(string noteId, int trackingId, string title, string message, TimeSpan timeFromNow, bool restrictTime, Dictionary<string, string> customData)
		{
			// Replaces any note with the same noteId; times are on the local clock (DateTime.Now).
			RemoveScheduledLocalNotification(noteId);
			DateTime fireAt = DateTime.Now + timeFromNow;
			// A time inside quiet hours moves to the next 9:00. 22:30 becomes 9:00 the next day,
			// and 21:00 sharp moves as well. 6:15 becomes 9:00 the same day, while 20:59 stays.
			if (restrictTime)
			{
				if (fireAt.Hour >= LastAllowedHour)
				{
					fireAt = fireAt.Date.AddDays(1).AddHours(FirstAllowedHour);
				}
				else if (fireAt.Hour < FirstAllowedHour)
				{
					fireAt = fireAt.Date.AddHours(FirstAllowedHour);
				}
			}
			sLocalNotes.Add(new LocalNote
			{
				noteId = noteId,
				trackingId = trackingId,
				title = title,
				message = message,
				fireAt = fireAt,
				customData = customData
			});
		}

		public static void RemoveScheduledLocalNotification(string noteId)
		{
			sLocalNotes.RemoveAll(note => note.noteId == noteId);
		}

		public static void ClearDeliveredLocalNotifications()
		{
			DateTime now = DateTime.Now;
			// Removes every note whose time is now or past on the local clock.
			sLocalNotes.RemoveAll(note => note.fireAt <= now);
		}

		/// <summary>
		/// owner is this component; chatType is empty when the channel has no known ChatInfo.
		/// </summary>
		public delegate void ChatReceivedCB(MonoBehaviour owner, string channel, string chatType);
		/// <summary>
		/// result is "OK" or "ERROR".
		/// </summary>
		public delegate void HistoryCompleteCB(string result);

		// A PubNub-style chat on the game server: chat/subscribe (polled), chat/history and chat/publish answer an ephemeral
		// {channels, messages: {channel: [{timetoken, message}]}, timetoken}; a private chat is "private.<other dbid>".
		private const string GameChatType = "GAME";
		private const string PrivateChatType = "PRIVATE";
		private const string PrivateChannelPrefix = "private.";
		private const int ChatHistoryCount = 50;
		private const int MaxChatsPerChannel = 100;
		/// <summary>
		/// After a good poll the wait is 3 s while game chat is subscribed, else 15 s; a failed
		/// poll always waits 15 s.
		/// </summary>
		private const float ChatPollSeconds = 15f;
		private const float GameChatPollSeconds = 3f;

		/// <summary>
		/// Channels as last sent by the server; any answer that carries "channels" replaces the
		/// whole list.
		/// </summary>
		private readonly List<ChatInfo> _chatChannels = new List<ChatInfo>();
		/// <summary>
		/// Private chats opened on this device; listed only while the server has no channel of the
		/// same name.
		/// </summary>
		private readonly List<ChatInfo> _localChatChannels = new List<ChatInfo>();
		/// <summary>
		/// Per channel, messages in ascending timeReceived order, no two with the same
		/// timeReceived.
		/// </summary>
		private readonly Dictionary<string, List<ChatMsg>> _chats = new Dictionary<string, List<ChatMsg>>();
		/// <summary>
		/// Per channel, the newest timeReceived counted as read; a missing entry reads as 0, so
		/// every message counts as new.
		/// </summary>
		private readonly Dictionary<string, long> _chatsReadUpTo = new Dictionary<string, long>();
		private readonly List<Action> _chatCountChangedListeners = new List<Action>();
		private readonly List<ChatReceivedCB> _chatReceivedListeners = new List<ChatReceivedCB>();
		private readonly List<HistoryCompleteCB> _historyCompleteListeners = new List<HistoryCompleteCB>();
		private long _chatDbid;
		private string _chatMembership;
		private long _chatTimetoken;
		/// <summary>
		/// Bumped by ResetChats; a request keeps the value from its start and is ignored on return
		/// if it has changed.
		/// </summary>
		private int _chatSession;
		private bool _chatActive;
		private bool _gameChatSubscribed;
		/// <summary>
		/// True while a subscribe request is in flight, so at most one poll runs at a time.
		/// </summary>
		private bool _chatPollPending;
		/// <summary>
		/// Realtime of the next allowed poll; 0 means poll on the next frame.
		/// </summary>
		private float _nextChatPoll;

		// the signed-in player (and the fleet and squad they are in) whose chats to follow
		public void RefreshChats(long playerDbid, string membership)
		{
			// A different player wipes everything, session included, before the new id is taken.
			// ResetChats also clears _chatActive, so the check below then forces an immediate
			// poll.
			if (playerDbid != _chatDbid)
			{
				ResetChats();
				_chatDbid = playerDbid;
			}
			// Turning chat on or changing membership schedules a poll for the next frame; the same
			// values again leave the schedule alone.
			if (!_chatActive || membership != _chatMembership)
			{
				_chatActive = true;
				_chatMembership = membership;
				_nextChatPoll = 0f;
			}
		}

		public ChatInfo InitiatePrivateChat(long dbid, string displayName)
		{
			string channel = PrivateChannelPrefix + dbid;
			// FindChat searches the merged list, so a server entry wins over a local one, and
			// repeat calls return the same object.
			ChatInfo info = FindChat(channel);
			if (info == null)
			{
				info = new ChatInfo { channel = channel, chatType = PrivateChatType, title = displayName };
				_localChatChannels.Add(info);
			}
			return info;
		}

		public List<ChatInfo> GetChatList()
		{
			// Server channels come first, and a local channel is added only if its name is not
			// already listed. The list is new on each call, but the ChatInfo objects are shared.
			List<ChatInfo> list = new List<ChatInfo>(_chatChannels);
			for (int i = 0; i < _localChatChannels.Count; i++)
			{
				if (list.Find(c => c.channel == _localChatChannels[i].channel) == null)
				{
					list.Add(_localChatChannels[i]);
				}
			}
			return list;
		}

		public ChatMsg[] GetAllChats(string channel)
		{
			List<ChatMsg> chats;
			// An unknown channel gives an empty array and marks nothing read.
			if (!_chats.TryGetValue(channel, out chats))
			{
				return new ChatMsg[0];
			}
			// Marks the channel read up to its newest message, which may raise the count-changed
			// event before this returns.
			MarkChatsRead(channel);
			return chats.ToArray();
		}

		public ChatMsg[] GetNewChats(string channel)
		{
			List<ChatMsg> chats;
			if (!_chats.TryGetValue(channel, out chats))
			{
				return new ChatMsg[0];
			}
			long readUpTo = ReadUpTo(channel);
			// Unlike NewChatsCount, this includes the player's own messages.
			List<ChatMsg> fresh = chats.FindAll(chat => chat.timeReceived > readUpTo);
			MarkChatsRead(channel);
			return fresh.ToArray();
		}

		public int NewChatsCount(string channel)
		{
			List<ChatMsg> chats;
			if (!_chats.TryGetValue(channel, out chats))
			{
				return 0;
			}
			long readUpTo = ReadUpTo(channel);
			int count = 0;
			for (int i = 0; i < chats.Count; i++)
			{
				// Own messages never count as new, even above the read mark.
				if (chats[i].timeReceived > readUpTo && chats[i].sourceDbid != _chatDbid)
				{
					count++;
				}
			}
			return count;
		}

		public int NewChatsTotalCount(bool excludeGameChat)
		{
			int count = 0;
			foreach (string channel in _chats.Keys)
			{
				// A channel with messages but no ChatInfo is always counted, even when game chat
				// is excluded.
				ChatInfo info = FindChat(channel);
				if (excludeGameChat && info != null && IsGameChat(info.chatType))
				{
					continue;
				}
				count += NewChatsCount(channel);
			}
			return count;
		}

		public bool IsGameChat(string chatType)
		{
			return chatType == GameChatType;
		}

		public void SubscribeToGameChat()
		{
			_chatActive = true;
			_gameChatSubscribed = true;
			// History is fetched at once instead of waiting for a poll. _nextChatPoll is
			// untouched, so the 3 s interval starts after the next poll completes.
			ChatRequest("chat/history", OnChatHistory, OnChatHistoryError, "count", ChatHistoryCount.ToString());
		}

		public void UnsubscribeFromGameChat()
		{
			// Only the flag changes: stored game messages stay. Later polls send game=0, and the
			// 15 s interval applies from the next completed poll.
			_gameChatSubscribed = false;
		}

		public void PublishChat(string channel, Dictionary<string, object> message, Action onError)
		{
			// The message goes as a JSON string in the query. On success the next poll is moved to
			// the next frame, so the sent message shows up without waiting out the interval.
			ChatRequest("chat/publish", data => _nextChatPoll = 0f, onError, "channel", channel, "message", Json.Serialize(message));
		}

		public void AddChatCountChangedListener(Action listener)
		{
			// Adding a listener already present does nothing, so each one is called once per
			// dispatch.
			if (!_chatCountChangedListeners.Contains(listener))
			{
				_chatCountChangedListeners.Add(listener);
			}
		}

		public void RemoveChatCountChangedListener(Action listener)
		{
			_chatCountChangedListeners.Remove(listener);
		}

		public void AddChatReceivedListener(ChatReceivedCB listener)
		{
			if (!_chatReceivedListeners.Contains(listener))
			{
				_chatReceivedListeners.Add(listener);
			}
		}

		public void RemoveChatReceivedListener(ChatReceivedCB listener)
		{
			_chatReceivedListeners.Remove(listener);
		}

		public void AddHistoryCompleteListener(HistoryCompleteCB listener)
		{
			if (!_historyCompleteListeners.Contains(listener))
			{
				_historyCompleteListeners.Add(listener);
			}
		}

		public void RemoveHistoryCompleteListener(HistoryCompleteCB listener)
		{
			_historyCompleteListeners.Remove(listener);
		}

		private void ResetChats()
		{
			// The session moves on first, so a request already in flight is ignored when it
			// returns.
			_chatSession++;
			_chatChannels.Clear();
			_localChatChannels.Clear();
			_chats.Clear();
			_chatsReadUpTo.Clear();
			_chatDbid = 0;
			_chatMembership = null;
			_chatTimetoken = 0;
			_chatActive = false;
			_gameChatSubscribed = false;
			_chatPollPending = false;
		}

		private void UpdateChats()
		{
			// Called every frame from Update; starts a subscribe only when chat is active, none is
			// in flight and the wait has passed.
			if (_chatActive && !_chatPollPending && Time.realtimeSinceStartup >= _nextChatPoll)
			{
				_chatPollPending = true;
				ChatRequest("chat/subscribe", OnChatPoll, OnChatPollError,
					"timetoken", _chatTimetoken.ToString(),
					"game", _gameChatSubscribed ? "1" : "0");
			}
		}

		private void OnChatPoll(IDictionary<string, object> data)
		{
			_chatPollPending = false;
			// The next poll is timed from when this answer arrived, not from when the request went
			// out.
			_nextChatPoll = Time.realtimeSinceStartup + (_gameChatSubscribed ? GameChatPollSeconds : ChatPollSeconds);
			ReadChatChannels(data);
			List<string> updated = ReadChatMessages(data, false);
			for (int i = 0; i < updated.Count; i++)
			{
				ChatInfo info = FindChat(updated[i]);
				string chatType = info != null ? info.chatType : string.Empty;
				// A copy is walked so listeners can add or remove themselves while being called.
				List<ChatReceivedCB> listeners = new List<ChatReceivedCB>(_chatReceivedListeners);
				for (int j = 0; j < listeners.Count; j++)
				{
					listeners[j](this, updated[i], chatType);
				}
			}
			// The count-changed event fires only when polling added something.
			if (updated.Count > 0)
			{
				DispatchChatCountChanged();
			}
		}

		private void OnChatPollError()
		{
			_chatPollPending = false;
			// A failed poll backs off to the slow interval even while game chat is subscribed.
			_nextChatPoll = Time.realtimeSinceStartup + ChatPollSeconds;
		}

		private void OnChatHistory(IDictionary<string, object> data)
		{
			ReadChatChannels(data);
			// History never reaches chat-received listeners. On success history-complete fires
			// first, then count-changed.
			ReadChatMessages(data, true);
			DispatchHistoryComplete("OK");
			DispatchChatCountChanged();
		}

		private void OnChatHistoryError()
		{
			DispatchHistoryComplete("ERROR");
		}

		private void ReadChatChannels(IDictionary<string, object> data)
		{
			object raw;
			// An answer without a "channels" list keeps the current list. One with a list replaces
			// it, skipping entries that are not objects.
			List<object> channels = data.TryGetValue("channels", out raw) ? raw as List<object> : null;
			if (channels == null)
			{
				return;
			}
			_chatChannels.Clear();
			for (int i = 0; i < channels.Count; i++)
			{
				IDictionary<string, object> entry = channels[i] as IDictionary<string, object>;
				if (entry != null)
				{
					ChatInfo info = new ChatInfo();
					JsonSerializable.Deserialize(info, entry);
					_chatChannels.Add(info);
				}
			}
		}

		// returns the channels that got new messages by polling; history older than anything polled counts as read
		private List<string> ReadChatMessages(IDictionary<string, object> data, bool fromHistory)
		{
			List<string> updated = new List<string>();
			object raw;
			if (data.TryGetValue("timetoken", out raw) && raw != null)
			{
				// Max keeps the token from moving back when an older answer is read after a newer
				// one.
				_chatTimetoken = Math.Max(_chatTimetoken, Convert.ToInt64(raw));
			}
			IDictionary<string, object> byChannel = data.TryGetValue("messages", out raw) ? raw as IDictionary<string, object> : null;
			if (byChannel == null)
			{
				return updated;
			}
			foreach (KeyValuePair<string, object> pair in byChannel)
			{
				List<object> entries = pair.Value as List<object>;
				if (entries == null)
				{
					continue;
				}
				List<ChatMsg> chats;
				// A channel sent with a message list, even an empty one, gets an entry here and
				// from then on is counted by NewChatsTotalCount.
				if (!_chats.TryGetValue(pair.Key, out chats))
				{
					chats = new List<ChatMsg>();
					_chats[pair.Key] = chats;
				}
				int added = 0;
				// Oldest message stored before this merge, or long.MaxValue when there was none;
				// used below for the first history read mark.
				long firstKnown = chats.Count > 0 ? chats[0].timeReceived : long.MaxValue;
				List<ChatMsg> incoming = new ChannelHistory(entries).chatList;
				for (int i = 0; i < incoming.Count; i++)
				{
					ChatMsg chat = incoming[i];
					// A message with the timeReceived of a stored one counts as a duplicate and is
					// skipped.
					if (chats.Exists(known => known.timeReceived == chat.timeReceived))
					{
						continue;
					}
					int at = chats.FindIndex(known => known.timeReceived > chat.timeReceived);
					// Goes before the first newer message or at the end, keeping ascending order:
					// stored 10 and 30 with incoming 20 gives 10, 20, 30.
					chats.Insert(at < 0 ? chats.Count : at, chat);
					added++;
				}
				if (chats.Count > MaxChatsPerChannel)
				{
					// Drops the oldest: 103 stored messages lose the first 3.
					chats.RemoveRange(0, chats.Count - MaxChatsPerChannel);
				}
				if (fromHistory && !_chatsReadUpTo.ContainsKey(pair.Key) && chats.Count > 0)
				{
					// Set only once per channel, by the first history read. With no earlier
					// messages, all loaded history counts as read. Otherwise the mark sits just
					// below the oldest earlier message, so messages from polls stay unread: an
					// earlier oldest of 500 gives a mark of 499.
					_chatsReadUpTo[pair.Key] = firstKnown == long.MaxValue ? chats[chats.Count - 1].timeReceived : firstKnown - 1;
				}
				// Only channels that gained a message from a poll are reported.
				if (added > 0 && !fromHistory)
				{
					updated.Add(pair.Key);
				}
			}
			return updated;
		}

		private ChatInfo FindChat(string channel)
		{
			return GetChatList().Find(c => c.channel == channel);
		}

		private long ReadUpTo(string channel)
		{
			long readUpTo;
			return _chatsReadUpTo.TryGetValue(channel, out readUpTo) ? readUpTo : 0L;
		}

		private void MarkChatsRead(string channel)
		{
			// Indexes directly; every caller here reaches this only after finding the channel in
			// _chats.
			List<ChatMsg> chats = _chats[channel];
			if (chats.Count == 0)
			{
				return;
			}
			long newest = chats[chats.Count - 1].timeReceived;
			// The mark only moves forward, and the event fires only when it moved.
			if (ReadUpTo(channel) < newest)
			{
				_chatsReadUpTo[channel] = newest;
				DispatchChatCountChanged();
			}
		}

		private void DispatchChatCountChanged()
		{
			// Walks a copy so listeners may add or remove listeners during dispatch.
			List<Action> listeners = new List<Action>(_chatCountChangedListeners);
			for (int i = 0; i < listeners.Count; i++)
			{
				listeners[i]();
			}
		}

		private void DispatchHistoryComplete(string result)
		{
			List<HistoryCompleteCB> listeners = new List<HistoryCompleteCB>(_historyCompleteListeners);
			for (int i = 0; i < listeners.Count; i++)
			{
				listeners[i](result);
			}
		}

		// a GET on the game server as NetMsg sends one, read as NetMsg reads its ephemeral answer
		private void ChatRequest(string path, Action<IDictionary<string, object>> onSuccess, Action onError, params string[] kvp)
		{
			StartCoroutine(SendChatRequest(_chatSession, path, onSuccess, onError, kvp));
		}

		private IEnumerator SendChatRequest(int session, string path, Action<IDictionary<string, object>> onSuccess, Action onError, string[] kvp)
		{
			// The path is appended straight after the configured server URL.
			StringBuilder url = new StringBuilder(global::Config.GetString("server")).Append(path);
			char separator = '?';
			// Pairs come as key then value. Values are URL-escaped but keys are not, and a lone
			// trailing key is ignored. Example: "timetoken","0","game","1" yields
			// ?timetoken=0&game=1.
			for (int i = 0; i + 1 < kvp.Length; i += 2)
			{
				url.Append(separator).Append(kvp[i]).Append('=').Append(WWW.EscapeURL(kvp[i + 1]));
				separator = '&';
			}
			if (AccessToken.IsTokenLoaded)
			{
				url.Append(separator).Append("access_token=").Append(WWW.EscapeURL(AccessToken.TokenInstance.Token));
			}
			WWW request = new WWW(url.ToString());
			yield return request;
			// A reset during the request drops the answer, and neither callback runs.
			if (session != _chatSession)
			{
				yield break;
			}
			// A transport error and an answer without an ephemeral entry both go to onError, which
			// may be null. onSuccess is called unchecked; every caller here passes one.
			IDictionary<string, object> data = string.IsNullOrEmpty(request.error) ? EphemeralData(Json.Deserialize(request.text)) : null;
			if (data != null)
			{
				onSuccess(data);
			}
			else if (onError != null)
			{
				onError();
			}
		}

		private static IDictionary<string, object> EphemeralData(object raw)
		{
			List<object> list = raw as List<object>;
			if (list == null)
			{
				// A lone object is wrapped so a list answer and a single answer take the same
				// path.
				list = new List<object> { raw };
			}
			for (int i = 0; i < list.Count; i++)
			{
				IDictionary<string, object> dict = list[i] as IDictionary<string, object>;
				object action;
				// The first object whose "action" is the string "ephemeral" is the payload; with
				// none, the result is null.
				if (dict != null && dict.TryGetValue("action", out action) && (action as string) == "ephemeral")
				{
					return dict;
				}
			}
			return null;
		}
	}
}
