/*
 * Builds an escaped query string from a NameValueCollection, and a Bearer authorization header
 * value from a token.
 */
using System.Collections.Specialized;
using System.Text;
using UnityEngine;

namespace ZentaLor
{
	public static class WebExtensions
	{
		public static string ToQueryString(this NameValueCollection parameters)
		{
			var query = new StringBuilder();
			foreach (string key in parameters.AllKeys)
			{
				string[] values = parameters.GetValues(key);
				if (values == null)
				{
					continue;
				}
				// Each value of a key gives its own pair, e.g. a=1, a=2, b=x gives a=1&a=2&b=x; a
				// null value is sent as empty.
				foreach (string value in values)
				{
					if (query.Length > 0)
					{
						query.Append('&');
					}
					query.Append(WWW.EscapeURL(key)).Append('=').Append(WWW.EscapeURL(value ?? string.Empty));
				}
			}
			return query.ToString();
		}

		public static string GenerateRawAuthorizationHeader(this string token)
		{
			return "Bearer " + token;
		}
	}
}
