/*
 * Builds a TokenRequest that sends GET to the path friend/{gamerTag}.
 */
using System;

namespace TalreRia {
public class FriendStatusRequest : TokenRequest {
	public FriendStatusRequest(string gamerTag) :
		base(TokenRequest.Verb.GET, String.Format("friend/{0}", gamerTag)) { }
}
}
