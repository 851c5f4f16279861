/*
 * Builds a TokenRequest that sends DELETE to the path friend/{gamerTag}.
 */
using System;

namespace TalreRia {
public class FriendDestroyRequest : TokenRequest {
	public FriendDestroyRequest(string gamerTag) :
		base(TokenRequest.Verb.DELETE, String.Format("friend/{0}", gamerTag)) { }
}
}
