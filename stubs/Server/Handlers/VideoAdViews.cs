// Stand-in for the game server: its video-ad limits. A campaign that the player's environment names
// (video_ad_campaign_limit) grants one watched ad per period; the player's video_ad_views keeps when each period ends,
// and admin/reset_video_ads forgets them.
using System.Text.Json.Nodes;

namespace Stubs.Server.Handlers
{
	public static class VideoAdViews
	{
		// null when the campaign grants this view, which is then counted; else the refusal to answer.
		public static Reply Refusal(Request request, string campaign)
		{
			var player = request.Player.Player;
			var limit = JsonData.Obj(JsonData.Obj(JsonData.Obj(player, "environment"), "video_ad_campaign_limit"), campaign);
			if (limit == null)
			{
				return Reply.Error(400, "video_ad", "No video ad is offered for " + campaign + ".");
			}
			var views = JsonData.Obj(player, "video_ad_views");
			if (views == null)
			{
				views = new JsonObject();
				player["video_ad_views"] = views;
			}
			if (JsonData.SecondsLeft(views, campaign, request.Clock) > 0)
			{
				return Reply.Error(400, "video_ad", "The video ads of " + campaign + " are used up for now.");
			}
			views[campaign] = JsonData.Timer(request.Clock, JsonData.Double(limit, "period_minutes") * 60);
			return null;
		}
	}
}
