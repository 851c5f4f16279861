/*
 * Holds friend data read from the server through IStreamSerializer. Player maps one friend's JSON
 * keys onto fields, for example pid into playerId and online into isOnline. Summary keeps the
 * friend list and raises OnFriendsLoaded after the list is read while loading. Status reads
 * friendship and invitation as raw values, only while loading and only when their keys are
 * present; it serializes the blocked and muted flags in both directions.
 */
using System;
using System.Collections.Generic;
using static JsonSerializable;

public class Friend
{
	public sealed class Player : ISerializable
	{
		public int id;
		public long dbid;
		public int playerId;
		public string displayName;
		public bool isOnline;
		public long heartbeat;
		public CrewAvatar crewAvatar;

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("id", ref id);
			s.Serialize("dbid", ref dbid);
			s.Serialize("pid", ref playerId);
			s.Serialize("display_name", ref displayName);
			s.Serialize("online", ref isOnline);
			s.Serialize("heartbeat", ref heartbeat);
			s.Serialize("crew_avatar", ref crewAvatar);
		}
	}

	public sealed class Summary : ISerializable
	{
		public List<Player> friends = new List<Player>();

		public event Action OnFriendsLoaded;

		/// <summary>
		/// FindAll builds a new list on each get, so editing the result leaves friends unchanged.
		/// </summary>
		public List<Player> friendsOnline
		{
			get { return friends.FindAll(friend => friend.isOnline); }
		}

		public void Serialize(IStreamSerializer s)
		{
			// The event fires only when SerializeList returns true while loading; nothing is
			// raised when saving.
			if (s.SerializeList("friends", ref friends) && s.isLoading && OnFriendsLoaded != null)
			{
				OnFriendsLoaded();
			}
		}
	}

	// a friendship or an invitation exists when the server sends one
	public sealed class Status : ISerializable
	{
		public object friendship;
		public object invitation;
		public bool isBlocked;
		public bool isMuted;

		public void Serialize(IStreamSerializer s)
		{
			if (s.isLoading)
			{
				if (s.HasKey("friendship"))
				{
					friendship = s.GetValue("friendship");
				}
				if (s.HasKey("invitation"))
				{
					invitation = s.GetValue("invitation");
				}
			}
			s.Serialize("blocked", ref isBlocked);
			s.Serialize("muted", ref isMuted);
		}
	}
}
