/*
 * Reads a ban reason and end time from a refused request's JSON body; hasReason and hasEndTime
 * tell which parts came through.
 */
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;
using static JsonSerializable;

namespace TalreRia.Net
{
	public sealed class PlayerBanStatus : ISerializable
	{
		public string banReason;
		public Timestamp banEndsIn;

		public bool hasReason
		{
			get { return !string.IsNullOrEmpty(banReason); }
		}

		public bool hasEndTime
		{
			get { return banEndsIn.IsDefined; }
		}

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("reason", ref banReason);
			s.SerializeTimestamp("ends_in", ref banEndsIn);
		}

		// A refused request of a banned player carries {"ban": {"reason": ..., "ends_in": seconds}}.
		public static PlayerBanStatus GetBanStatusFromResponse(WWW request)
		{
			// Null comes back whenever there is no request or body, the body isn't a JSON object,
			// or "ban" is missing or not an object, so a null result means no ban data was found.
			if (request == null || string.IsNullOrEmpty(request.text))
			{
				return null;
			}
			var data = Json.Deserialize(request.text) as Dictionary<string, object>;
			object ban;
			if (data == null || !data.TryGetValue("ban", out ban))
			{
				return null;
			}
			var banData = ban as Dictionary<string, object>;
			if (banData == null)
			{
				return null;
			}
			var status = new PlayerBanStatus();
			JsonSerializable.Deserialize(status, banData);
			return status;
		}
	}
}
