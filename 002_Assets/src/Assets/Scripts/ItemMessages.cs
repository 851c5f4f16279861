/*
 * Static helpers that build the item server requests for equipping, crafting and replicating,
 * passing the caller's success and error callbacks straight to NetMsg.
 */
using System.Collections.Generic;

public static class ItemMessages
{
	public static void Equip(long crewId, long itemId, int slotIndex, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post("item/equip", success, error,
			"crew_id", crewId.ToString(),
			"item_id", itemId.ToString(),
			"index", slotIndex.ToString());
	}

	// buildAll crafts the missing components of the recipe as well (one-tap craft)
	public static void Craft(long archetypeId, long crewBuffId, long consumableId, bool buildAll, string validityHash, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Builder builder = NetMsg.Post("item/craft")
			.OnSuccess(success)
			.OnError(error)
			.Param("archetype_id", archetypeId)
			.Param("build_all", buildAll ? "true" : "false");
		// IDs of 0 or less, and an empty hash, are left out of the request entirely.
		if (crewBuffId > 0)
		{
			builder.Param("crew_buff_id", crewBuffId);
		}
		if (consumableId > 0)
		{
			builder.Param("consumable_id", consumableId);
		}
		if (!string.IsNullOrEmpty(validityHash))
		{
			builder.Param("validity_hash", validityHash);
		}
		builder.Send();
	}

	public static void Replicate(long archetypeId, Dictionary<int, int> fuel, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Builder builder = NetMsg.Post("item/replicate")
			.OnSuccess(success)
			.OnError(error)
			.Param("archetype_id", archetypeId);
		foreach (var entry in fuel)
		{
			// Each fuel entry becomes its own indexed parameter; for example, {12: 3} sends
			// fuel[12]=3.
			builder.Param("fuel[" + entry.Key + "]", entry.Value);
		}
		builder.Send();
	}
}
