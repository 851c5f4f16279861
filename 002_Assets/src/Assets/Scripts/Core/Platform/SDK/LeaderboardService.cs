/*
 * Requests one page of a leaderboard through the platform service's GET helper and turns the JSON
 * reply into a BoardResponse. The page is chosen by a start offset and a count in the query
 * string. Like every Get, the returned promise stays unresolved when the request fails.
 */
using Core.Platform.SDK.Leaderboard;

namespace Core.Platform.SDK
{
	public class LeaderboardService
	{
		private readonly PlatformService _platform;

		public LeaderboardService(PlatformService platform)
		{
			_platform = platform;
		}

		public Promise<BoardResponse> GetBoard(string boardId, int start, int count)
		{
			string path = string.Format("leaderboard/{0}?start={1}&count={2}", boardId, start, count);
			return _platform.Get(path).Map(result =>
			{
				var response = new BoardResponse();
				JsonSerializable.Deserialize(response, result);
				return response;
			});
		}
	}
}
