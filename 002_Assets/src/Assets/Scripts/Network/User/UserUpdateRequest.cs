/*
 * Builds a TokenRequest that POSTs the given name-value pairs to api/user/update.
 */
using ZentaLor;
using System.Collections.Specialized;

namespace TalreRia {
public class UserUpdateRequest : TokenRequest {
	public UserUpdateRequest(NameValueCollection userData) :
		base(TokenRequest.Verb.POST, "api/user/update", userData) { }
}
}
