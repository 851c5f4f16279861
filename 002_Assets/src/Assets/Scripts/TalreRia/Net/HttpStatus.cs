/*
 * Broad HTTP status classes, from informational through server error, plus Unknown.
 */
namespace TalreRia.Net
{
	public enum HttpStatus
	{
		Unknown,
		Informational,
		Success,
		Redirection,
		ClientError,
		ServerError
	}
}
