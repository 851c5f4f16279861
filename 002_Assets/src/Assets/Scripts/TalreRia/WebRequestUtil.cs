/*
 * Extension methods that read the HTTP status of a finished WWW and sort a status code into its
 * class.
 */
using System.Globalization;
using TalreRia.Net;
using UnityEngine;

namespace TalreRia
{
	public static class WebRequestUtil
	{
		// A request that reached no server has no status line: the server counts as unavailable.
		public static HttpStatusCode GetStatusCode(this WWW request)
		{
			string statusLine;
			if (request == null || request.responseHeaders == null || !request.responseHeaders.TryGetValue("STATUS", out statusLine))
			{
				return HttpStatusCode.ServiceUnavailable;
			}
			// The status line splits on spaces, so "HTTP/1.1 404 Not Found" gives parts[1] =
			// "404". A line with no second part, or a non-numeric one, counts as unavailable.
			string[] parts = statusLine.Split(' ');
			int code;
			if (parts.Length < 2 || !int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out code))
			{
				return HttpStatusCode.ServiceUnavailable;
			}
			return (HttpStatusCode)code;
		}

		public static HttpStatus GetStatus(this HttpStatusCode code)
		{
			// Each class is a band one hundred wide: 503 gives ServerError, and 99 or anything
			// from 600 up gives Unknown.
			int value = (int)code;
			if (value >= 100 && value < 200)
			{
				return HttpStatus.Informational;
			}
			if (value >= 200 && value < 300)
			{
				return HttpStatus.Success;
			}
			if (value >= 300 && value < 400)
			{
				return HttpStatus.Redirection;
			}
			if (value >= 400 && value < 500)
			{
				return HttpStatus.ClientError;
			}
			if (value >= 500 && value < 600)
			{
				return HttpStatus.ServerError;
			}
			return HttpStatus.Unknown;
		}
	}
}
