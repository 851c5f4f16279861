/*
 * A few HTTP status codes under their standard numeric values.
 */
namespace TalreRia.Net
{
	public enum HttpStatusCode
	{
		BadRequest = 400,
		Unauthorized = 401,
		Forbidden = 403,
		NotFound = 404,
		RequestTimeout = 408,
		UpgradeRequired = 426,
		ServiceUnavailable = 503
	}
}
