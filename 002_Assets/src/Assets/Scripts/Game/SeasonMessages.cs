/*
 * Sends season requests through NetMsg. Refresh is a Get, while claiming, buying tiers,
 * acknowledging and concluding are Posts that name the season by its id as a decimal string under
 * "id".
 */
namespace Game
{
	public static class SeasonMessages
	{
		public static void Refresh(NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
		{
			NetMsg.Get("season/refresh", success, error);
		}

		public static void ClaimTierRewards(long seasonId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
		{
			NetMsg.Post("season/claim_tier_rewards", success, error,
				"id", seasonId.ToString());
		}

		/// <summary>
		/// tier is sent as a decimal string beside the season id, naming the tier to buy through.
		/// </summary>
		public static void PurchaseThroughTier(long seasonId, int tier, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
		{
			NetMsg.Post("season/purchase_through_tier", success, error,
				"id", seasonId.ToString(),
				"tier", tier.ToString());
		}

		public static void Acknowledge(long seasonId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
		{
			NetMsg.Post("season/acknowledge", success, error,
				"id", seasonId.ToString());
		}

		public static void Conclude(long seasonId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
		{
			NetMsg.Post("season/conclude", success, error,
				"id", seasonId.ToString());
		}
	}
}
