/*
 * Builds a TokenRequest that sends GET to the path friend, without parameters.
 */
using ZentaLor;

namespace TalreRia {
public class FriendListRequest : TokenRequest {
	public FriendListRequest(): base(TokenRequest.Verb.GET, "friend") { }
}
}
