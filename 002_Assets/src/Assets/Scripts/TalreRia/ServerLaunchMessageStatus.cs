/*
 * Fetches an optional pre-login message from the game server and keeps it for later reading. Run
 * RequestMessageDataAsCoroutine to completion, then call GetMessage. GetMessagePlatform supplies
 * the platform name that narrows the request.
 */
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

namespace TalreRia
{
	public class ServerLaunchMessageStatus
	{
		private ServerLaunchMessage _message;

		// The server's message to show before login (maintenance, an outage); none when it sends none or cannot be reached.
		public IEnumerator RequestMessageDataAsCoroutine(string platform = null)
		{
			// Cleared first, so a failed or empty reply never leaves an earlier message in place.
			_message = null;
			string url = global::Config.GetString("server") + "launch/message";
			if (!string.IsNullOrEmpty(platform))
			{
				url += "?platform=" + WWW.EscapeURL(platform);
			}
			var request = new WWW(url);
			yield return request;
			if (!string.IsNullOrEmpty(request.error))
			{
				yield break;
			}
			// Any of these ends the coroutine with no message: a request error, a reply that is
			// not a JSON object, or an object without a text key.
			var data = Json.Deserialize(request.text) as Dictionary<string, object>;
			if (data == null || !data.ContainsKey("text"))
			{
				yield break;
			}
			var message = new ServerLaunchMessage();
			JsonSerializable.Deserialize(message, data);
			// A text key that holds an empty string also counts as no message.
			if (!string.IsNullOrEmpty(message.text))
			{
				_message = message;
			}
		}

		public ServerLaunchMessage GetMessage()
		{
			return _message;
		}

		public static string GetMessagePlatform()
		{
			// All three desktop players report as steam. The editor and any other platform give
			// null, which leaves the platform query off the URL.
			switch (Application.platform)
			{
				case RuntimePlatform.Android:
					return "android";
				case RuntimePlatform.IPhonePlayer:
					return "ios";
				case RuntimePlatform.WebGLPlayer:
					return "webgl";
				case RuntimePlatform.WindowsPlayer:
				case RuntimePlatform.OSXPlayer:
				case RuntimePlatform.LinuxPlayer:
					return "steam";
				default:
					return null;
			}
		}
	}
}
