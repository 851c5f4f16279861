/// <summary>
/// Wraps the friend endpoints as one-line requests through NetMsg: the list is read with Get, and
/// every change is a Post. A player is named by dbid, sent as a decimal string, except in the
/// InviteFriend overload that takes a name and sends it under "name" as given. The calls that need
/// only a dbid go through PostForPlayer, which posts that single parameter to the url it is handed.
/// Callbacks are passed straight to NetMsg, success first and then error.
/// </summary>
public static class FriendMessages
{
	public static void GetFriends(NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Get("friend/list", success, error);
	}

	public static void InviteFriend(long dbid, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post("friend/invite", success, error,
			"dbid", dbid.ToString());
	}

	public static void InviteFriend(string name, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post("friend/invite", success, error,
			"name", name);
	}

	public static void CancelFriendInvite(long dbid, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		PostForPlayer("friend/cancel_invite", dbid, success, error);
	}

	public static void Unfriend(long dbid, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		PostForPlayer("friend/unfriend", dbid, success, error);
	}

	public static void BlockPlayer(long dbid, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		PostForPlayer("friend/block", dbid, success, error);
	}

	public static void UnBlockPlayer(long dbid, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		PostForPlayer("friend/unblock", dbid, success, error);
	}

	public static void MutePlayer(long dbid, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		PostForPlayer("friend/mute", dbid, success, error);
	}

	public static void UnMutePlayer(long dbid, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		PostForPlayer("friend/unmute", dbid, success, error);
	}

	private static void PostForPlayer(string url, long dbid, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post(url, success, error,
			"dbid", dbid.ToString());
	}
}
