/*
 * Builds one WWW request from a verb, a path and form parameters, and adds the access token's
 * authorization header when there is a token. It then reports the parsed JSON object to onSuccess,
 * or the raw WWW to onError. Perform must run as a coroutine, and the request is built only when
 * it starts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using MiniJSON;
using UnityEngine;
using ZentaLor;

namespace TalreRia
{
	public class TokenRequest
	{
		public enum Verb
		{
			GET,
			POST,
			PUT,
			DELETE
		}

		private readonly Verb _verb;
		private readonly string _path;
		private readonly NameValueCollection _parameters;

		public TokenRequest(Verb verb, string path) : this(verb, path, new NameValueCollection())
		{
		}

		public TokenRequest(Verb verb, string path, NameValueCollection parameters)
		{
			_verb = verb;
			_path = path;
			// A null collection becomes empty, so later Count and ToQueryString calls need no null
			// check.
			_parameters = parameters ?? new NameValueCollection();
		}

		public IEnumerator Perform(string host, AccessToken token, Action<Dictionary<string, object>> onSuccess, Action<WWW> onError)
		{
			WWW request = MakeRequest(host, token);
			yield return request;

			Dictionary<string, object> result = null;
			// A network error and a body that is not a JSON object both go to onError, so
			// onSuccess never receives null.
			if (string.IsNullOrEmpty(request.error))
			{
				result = Json.Deserialize(request.text) as Dictionary<string, object>;
			}
			if (result != null)
			{
				if (onSuccess != null)
				{
					onSuccess(result);
				}
			}
			else if (onError != null)
			{
				onError(request);
			}
		}

		private WWW MakeRequest(string host, AccessToken token)
		{
			var headers = new Dictionary<string, string>();
			headers["Accept"] = "application/json";
			if (token != null && !string.IsNullOrEmpty(token.Token))
			{
				headers["Authorization"] = token.Token.GenerateRawAuthorizationHeader();
			}
			// host and _path are joined as they are, so one of them must supply the slash.
			string url = host + _path;
			if (_verb == Verb.GET)
			{
				// For GET the parameters go in the query string; every other verb sends them as a
				// form-encoded body, even when it is empty.
				if (_parameters.Count > 0)
				{
					url += "?" + _parameters.ToQueryString();
				}
				return new WWW(url, null, headers);
			}
			// WWW sends only GET and POST: PUT and DELETE go as a POST naming its method, which the platform reads.
			if (_verb != Verb.POST)
			{
				headers["X-HTTP-Method-Override"] = _verb.ToString();
			}
			headers["Content-Type"] = "application/x-www-form-urlencoded";
			return new WWW(url, Encoding.UTF8.GetBytes(_parameters.ToQueryString()), headers);
		}
	}
}
