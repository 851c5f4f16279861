/*
 * Gets OAuth2 access tokens by form-posting grant parameters to the platform host and turning the
 * JSON answer into an AccessToken. Each login method builds its grant fields, and RequestToken
 * adds client_id and starts PostTokenRequest on the owner MonoBehaviour. The coroutine then calls
 * back once, with a token or with the request wrapped in NetMsg.Response. PerformTokenRequest
 * instead runs a caller-made TokenRequest against the same host.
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
	// POST oauth/token on the platform host: grant_type password, client_credentials (a new guest) or thirdparty, with client_id
	public class OAuth2Client
	{
		private const string TokenPath = "oauth/token";

		/// <summary>
		/// Coroutines run on this component and stop if it is destroyed or its GameObject is
		/// deactivated; then neither callback runs.
		/// </summary>
		private readonly MonoBehaviour _owner;
		/// <summary>
		/// Joined to TokenPath with no separator, so it needs its own trailing slash.
		/// </summary>
		private readonly string _host;
		private readonly string _clientId;

		public OAuth2Client(MonoBehaviour owner, string host, string clientId)
		{
			_owner = owner;
			_host = host;
			_clientId = clientId;
		}

		public static string GenerateAuthorizationHeader(string token)
		{
			// Uses the same string extension that PaymentService uses for its Authorization
			// header.
			return token.GenerateRawAuthorizationHeader();
		}

		public void LoginUser(string username, string password, Action<AccessToken> onSuccess, Action<NetMsg.Response> onError)
		{
			var parameters = new NameValueCollection();
			parameters.Add("grant_type", "password");
			parameters.Add("username", username);
			parameters.Add("password", password);
			RequestToken(parameters, onSuccess, onError);
		}

		public void ProvisionGuest(Action<AccessToken> onSuccess, Action<NetMsg.Response> onError)
		{
			var parameters = new NameValueCollection();
			parameters.Add("grant_type", "client_credentials");
			RequestToken(parameters, onSuccess, onError);
		}

		public void LoginThirdParty(string name, string accessToken, string uid, Action<AccessToken> onSuccess, Action<NetMsg.Response> onError)
		{
			var parameters = new NameValueCollection();
			parameters.Add("grant_type", "thirdparty");
			parameters.Add("thirdparty.name", name);
			parameters.Add("thirdparty.uid", uid);
			parameters.Add("thirdparty.access_token", accessToken);
			RequestToken(parameters, onSuccess, onError);
		}

		public void PerformTokenRequest(TokenRequest request, AccessToken token, Action<Dictionary<string, object>> onSuccess, Action<NetMsg.Response> onError)
		{
			_owner.StartCoroutine(request.Perform(_host, token, onSuccess, failed =>
			{
				if (onError != null)
				{
					onError(new NetMsg.Response(failed));
				}
			}));
		}

		private void RequestToken(NameValueCollection parameters, Action<AccessToken> onSuccess, Action<NetMsg.Response> onError)
		{
			// Added here so every grant type carries the client id.
			parameters.Add("client_id", _clientId);
			_owner.StartCoroutine(PostTokenRequest(parameters, onSuccess, onError));
		}

		private IEnumerator PostTokenRequest(NameValueCollection parameters, Action<AccessToken> onSuccess, Action<NetMsg.Response> onError)
		{
			var headers = new Dictionary<string, string>();
			headers["Accept"] = "application/json";
			headers["Content-Type"] = "application/x-www-form-urlencoded";
			// The body is the parameters as a UTF-8 query string; passing a body makes WWW send a
			// POST.
			var request = new WWW(_host + TokenPath, Encoding.UTF8.GetBytes(parameters.ToQueryString()), headers);
			yield return request;

			AccessToken token = null;
			if (string.IsNullOrEmpty(request.error))
			{
				var data = Json.Deserialize(request.text) as Dictionary<string, object>;
				if (data != null)
				{
					token = new AccessToken();
					JsonSerializable.Deserialize(token, data);
				}
			}
			// Success needs a JSON object with a non-empty token. An answer without errors that
			// lacks one still goes to onError, with the raw request.
			if (token != null && !string.IsNullOrEmpty(token.Token))
			{
				if (onSuccess != null)
				{
					onSuccess(token);
				}
			}
			else if (onError != null)
			{
				onError(new NetMsg.Response(request));
			}
		}
	}
}
