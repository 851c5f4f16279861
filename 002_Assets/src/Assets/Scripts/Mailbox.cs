/*
 * Holds the data types that mailbox server answers are read into: counts of received messages with
 * a change event, the details of one message, and the list answer that carries those details.
 */
using System;
using System.Collections.Generic;
using static JsonSerializable;

public class Mailbox
{
	public sealed class Reasons : ISerializable
	{
		public int friends;

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("friends", ref friends);
		}
	}

	public sealed class Counts : ISerializable
	{
		public int received;
		public Reasons reasons = new Reasons();

		public event Action OnCountChanges;

		public void Serialize(IStreamSerializer s)
		{
			// Each Serialize call's result is collected into one flag, so the event fires once per
			// load even when several fields changed.
			bool changed = s.Serialize("received", ref received);
			// The non-short-circuit |= makes reasons be serialized even when received already
			// reported a change.
			changed |= s.Serialize("reasons", ref reasons);
			if (changed && s.isLoading && OnCountChanges != null)
			{
				OnCountChanges();
			}
		}
	}

	public sealed class MessageDetails : ISerializable
	{
		public long msgId;
		public string subject;
		public string body;
		public string fromScreenName = string.Empty;
		public long created;
		public long expires;
		public PlayerBrief player;
		public object rewardDetails;

		public void Serialize(IStreamSerializer s)
		{
			// The server's "id" key maps to msgId.
			s.Serialize("id", ref msgId);
			s.Serialize("subject", ref subject);
			s.Serialize("body", ref body);
			s.Serialize("from_screen_name", ref fromScreenName);
			s.Serialize("created", ref created);
			s.Serialize("expires", ref expires);
			s.Serialize("player", ref player);
			// Reward details are kept raw as read, only when loading and only when the key is
			// present, so a later answer without it keeps the earlier value and saving never
			// writes it.
			if (s.isLoading && s.HasKey("reward_details"))
			{
				rewardDetails = s.GetValue("reward_details");
			}
		}
	}

	public sealed class ListBodyResponse : ISerializable
	{
		public List<MessageDetails> msgs = new List<MessageDetails>();

		public void Serialize(IStreamSerializer s)
		{
			s.SerializeList("msgs", ref msgs);
		}
	}
}
