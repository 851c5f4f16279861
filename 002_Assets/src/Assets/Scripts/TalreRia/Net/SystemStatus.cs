/*
 * Keeps per-language system status messages from the server's system_status endpoint in one shared
 * instance, which sends its first request when it is created. Each GetSystemStatus call takes in a
 * finished answer if there is one, and starts a new request when none is pending and 60 seconds
 * have passed since the last one.
 */
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;
using static JsonSerializable;

namespace TalreRia.Net
{
	public sealed class SystemStatus : ISerializable
	{
		private const string DefaultLanguage = "en";
		private const float RefreshSeconds = 60f;

		private static SystemStatus sInstance;

		private Dictionary<string, SystemStatusMessage> _messages = new Dictionary<string, SystemStatusMessage>();
		private WWW _request;
		private float _requestedAt;

		public static SystemStatus Instance
		{
			get
			{
				if (sInstance == null)
				{
					sInstance = new SystemStatus();
					sInstance.Request();
				}
				return sInstance;
			}
		}

		public void Serialize(IStreamSerializer s)
		{
			s.SerializeDictionary("messages", ref _messages);
		}

		// The status is fetched in the background: a message shows once its answer is in, and is asked again a while later.
		public SystemStatusMessage GetSystemStatus(string lang)
		{
			TakeAnswer();
			// A request started at 10 s leads to a new one on the first call at 70 s or later; a
			// failed request is retried on the same schedule.
			if (_request == null && Time.realtimeSinceStartup - _requestedAt >= RefreshSeconds)
			{
				Request();
			}
			if (_messages == null)
			{
				return null;
			}
			SystemStatusMessage message;
			if (!string.IsNullOrEmpty(lang) && _messages.TryGetValue(lang, out message) && message != null)
			{
				return message;
			}
			// A missing language, or a null entry for it, falls back to "en", and null is returned
			// when that is missing too.
			_messages.TryGetValue(DefaultLanguage, out message);
			return message;
		}

		private void Request()
		{
			_requestedAt = Time.realtimeSinceStartup;
			_request = new WWW(global::Config.GetString("server") + "system_status");
		}

		private void TakeAnswer()
		{
			if (_request == null || !_request.isDone)
			{
				return;
			}
			if (string.IsNullOrEmpty(_request.error))
			{
				var data = Json.Deserialize(_request.text) as Dictionary<string, object>;
				if (data != null)
				{
					// A fresh dictionary with kReplace drops languages absent from the new answer;
					// an error or a non-object answer keeps the old messages.
					_messages = new Dictionary<string, SystemStatusMessage>();
					JsonSerializable.Deserialize(this, data, ListMode.kReplace);
				}
			}
			_request = null;
		}
	}
}
