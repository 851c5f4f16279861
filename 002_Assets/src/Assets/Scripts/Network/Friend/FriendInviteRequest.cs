/*
 * Builds a TokenRequest that sends POST to friend/{gamerTag}/invite.
 */
using System;

namespace TalreRia {
public class FriendInviteRequest : TokenRequest {
	public FriendInviteRequest(string gamerTag) :
		base(TokenRequest.Verb.POST, String.Format("friend/{0}/invite", gamerTag)) { }
}
}
