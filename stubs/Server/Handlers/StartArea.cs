// Stand-in for the game server: what the client asks before anyone signs in (the launch message, the system status).
using System.Text.Json.Nodes;

namespace Stubs.Server.Handlers
{
	public sealed class StartArea : IArea
	{
		public void Register(GameServer server)
		{
			server.Router.GameOpen("GET", "launch/message", LaunchMessage);
			server.Router.GameOpen("GET", "system_status", SystemStatus);
		}

		// The message for that platform, else the one for every platform (no "platform"), else {}.
		static Reply LaunchMessage(Request request)
		{
			var platform = request.Get("platform");
			JsonObject general = null;
			foreach (var message in request.Server.World.All("launch_message"))
			{
				var forPlatform = JsonData.Str(message, "platform");
				if (!string.IsNullOrEmpty(platform) && forPlatform == platform)
				{
					return Reply.Json(JsonData.Object("title", JsonData.Str(message, "title"), "text", JsonData.Str(message, "text")));
				}
				if (string.IsNullOrEmpty(forPlatform) && general == null)
				{
					general = message;
				}
			}
			if (general != null && string.IsNullOrEmpty(platform))
			{
				return Reply.Json(JsonData.Object("title", JsonData.Str(general, "title"), "text", JsonData.Str(general, "text")));
			}
			return Reply.Empty();
		}

		// {"messages": {lang: {"title", "message"}}}, one per system_status object in the data.
		static Reply SystemStatus(Request request)
		{
			var messages = new JsonObject();
			foreach (var status in request.Server.World.All("system_status"))
			{
				messages[JsonData.Str(status, "lang") ?? "en"] = JsonData.Object("title", JsonData.Str(status, "title"), "message", JsonData.Str(status, "message"));
			}
			return Reply.Json(JsonData.Object("messages", messages));
		}
	}
}
