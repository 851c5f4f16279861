/// <summary>
/// Wraps the mailbox endpoints as static request methods built on NetMsg: listing with bodies,
/// accepting or denying a message by id, and asking for the fleet invite count.
/// </summary>
public static class MailboxMessages
{
	public static void ListWithBody(string box, string reason, int offset, int count, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Builder builder = NetMsg.Get("mailbox/list_with_body")
			.OnSuccess(success)
			.OnError(error)
			.Param("box", box)
			.Param("offset", offset)
			.Param("count", count);
		// The reason parameter is sent only when it is non-empty, so an empty string asks for
		// every reason.
		if (!string.IsNullOrEmpty(reason))
		{
			builder.Param("reason", reason);
		}
		builder.Send();
	}

	public static void Accept(long messageId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		// The message id is posted as a string under the key "id"; Deny uses the same form.
		NetMsg.Post("mailbox/accept", success, error,
			"id", messageId.ToString());
	}

	public static void Deny(long messageId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post("mailbox/deny", success, error,
			"id", messageId.ToString());
	}

	// the answer updates Account.fleetInviteCounts, whose change the HUD shows
	public static void FleetInviteCount()
	{
		NetMsg.Get("mailbox/fleet_invite_count", null, null);
	}
}
