/*
 * Builds a TokenRequest that sends PUT to the path friend/{gamerTag}.
 */
using System;

namespace TalreRia {
public class FriendIgnoreRequest : TokenRequest {
	public FriendIgnoreRequest(string gamerTag) :
		base(TokenRequest.Verb.PUT, String.Format("friend/{0}", gamerTag)) { }
}
}
