/*
 * Builds a TokenRequest that sends GET to the path api/user.
 */
using ZentaLor;

namespace TalreRia {
public class UserInfoRequest : TokenRequest {
	public UserInfoRequest() : base(TokenRequest.Verb.GET, "api/user") { }
}
}
