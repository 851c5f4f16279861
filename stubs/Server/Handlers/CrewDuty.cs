// Stand-in for the game server: crew sent out on a voyage or a shuttle (the crew's active_status, active_id and
// active_index, as the client reads them) and back again.
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace Stubs.Server.Handlers
{
	public static class CrewDuty
	{
		// The player's crew of those ids, each idle and named once; null (and the refusal) otherwise.
		public static List<JsonObject> Idle(PlayerState player, List<long> ids, out Reply refusal)
		{
			var crew = new List<JsonObject>();
			refusal = null;
			foreach (var id in ids)
			{
				var member = player.Store.Get("crew", id);
				if (member == null)
				{
					refusal = Reply.Error(400, "crew_ids", "There is no crew " + id + ".");
					return null;
				}
				if (JsonData.Int(member, "active_status") != 0 || crew.Contains(member))
				{
					refusal = Reply.Error(400, "crew_ids", JsonData.Str(member, "name") + " is busy.");
					return null;
				}
				crew.Add(member);
			}
			return crew;
		}

		// Each crew member goes on the activity (status, its id) in its slot: upd crew.
		public static void Send(Actions actions, List<JsonObject> crew, int status, long activityId)
		{
			for (int i = 0; i < crew.Count; i++)
			{
				Set(actions, crew[i], status, activityId, i);
			}
		}

		// The crew member is back, idle: upd crew.
		public static void Free(Actions actions, JsonObject member)
		{
			Set(actions, member, 0, 0, 0);
		}

		// The crew member on the activity in that slot (idle: status 0): upd crew.
		public static void Set(Actions actions, JsonObject member, int status, long activityId, int index)
		{
			member["active_status"] = status;
			member["active_id"] = activityId;
			member["active_index"] = index;
			actions.Update("crew", JsonData.Object("id", JsonData.Long(member, "id"), "active_status", status, "active_id", activityId, "active_index", index));
		}
	}
}
