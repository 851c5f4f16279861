// Stand-in for the game server: its replies. A game reply is a list of actions as NetMsg applies them
// (update / replace / delete / ephemeral); errors carry a status >= 400 and the bodies ErrorPanel reads.
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace Stubs.Server
{
	public sealed class Reply
	{
		public int Status = 200;
		public JsonNode Body;
		public string PlainText;
		public readonly Dictionary<string, string> Headers = new Dictionary<string, string>();

		public static Reply Json(JsonNode body)
		{
			return new Reply { Body = body };
		}

		public static Reply Json(int status, JsonNode body)
		{
			return new Reply { Status = status, Body = body };
		}

		// a text/plain body, as a service that is not the game server answers
		public static Reply Plain(string text)
		{
			return new Reply { PlainText = text };
		}

		public static Reply Empty()
		{
			return new Reply { Body = new JsonObject() };
		}

		// {"error":{field:[message]}}, as form checks answer.
		public static Reply Error(int status, string field, string message)
		{
			var messages = new JsonArray();
			messages.Add(message);
			var error = new JsonObject();
			error[field] = messages;
			return Json(status, JsonData.Object("error", error));
		}

		// {"system":{"message":...}}, as the server answers a call it refuses.
		public static Reply System(int status, string message)
		{
			return Json(status, JsonData.Object("system", JsonData.Object("message", message)));
		}

		public static Reply Message(int status, string message)
		{
			return Json(status, JsonData.Object("message", message));
		}

		public static Reply Unauthorized()
		{
			return Json(401, JsonData.Object("error", "invalid_token", "error_description", "The access token is missing, expired or unknown."));
		}

		// A banned player: 403 {"ban": {"reason", "ends_in" seconds}} (ends_in 0: no end).
		public static Reply Banned(string reason, double endsIn)
		{
			var ban = JsonData.Object("reason", reason);
			if (endsIn > 0)
			{
				ban["ends_in"] = endsIn;
			}
			return Json(403, JsonData.Object("ban", ban));
		}

		// A purchase refused for want of currency.
		public static Reply NotEnoughCurrency()
		{
			return Json(400, JsonData.Object("ecode", 300, "message", "Not enough currency."));
		}
	}

	// The actions of one game reply, in order; each object is copied as it is now.
	public sealed class Actions
	{
		readonly JsonArray _list = new JsonArray();
		JsonObject _ephemeral;

		public Actions Update(string type, JsonObject obj)
		{
			return Add("update", type, obj);
		}

		public Actions Replace(string type, JsonObject obj)
		{
			return Add("replace", type, obj);
		}

		// Deletes the whole object of that type and id.
		public Actions Delete(string type, long id)
		{
			return Add("delete", type, JsonData.Object("id", id));
		}

		// Deletes a nested part: {"id": owner id, "<list>": [{"id": part id}]}.
		public Actions DeletePart(string type, JsonObject part)
		{
			return Add("delete", type, part);
		}

		public Actions Ephemeral(string key, object value)
		{
			if (_ephemeral == null)
			{
				_ephemeral = JsonData.Object("action", "ephemeral");
				_list.Add(_ephemeral);
			}
			_ephemeral[key] = JsonData.Node(value);
			return this;
		}

		public int Count
		{
			get { return _list.Count; }
		}

		// One action goes as one object (some callers read the raw text as an object), more as a list.
		public Reply Reply()
		{
			return global::Stubs.Server.Reply.Json(_list.Count == 1 ? _list[0].DeepClone() : _list.DeepClone());
		}

		Actions Add(string action, string type, JsonObject obj)
		{
			var entry = JsonData.Object("action", action);
			entry[type] = obj.DeepClone();
			_list.Add(entry);
			return this;
		}
	}
}
