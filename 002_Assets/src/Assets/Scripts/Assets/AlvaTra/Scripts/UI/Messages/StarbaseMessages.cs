/*
 * Wraps each starbase server call in one method that sends a request to a fixed path with string
 * parameters and hands the caller's success and error callbacks to NetMsg. Status and RefreshTimer
 * are GETs without parameters; the rest are POSTs. Ids, quantities and flags are turned into
 * strings before sending.
 */
namespace Assets.AlvaTra.Scripts.UI.Messages
{
	public static class StarbaseMessages
	{
		public static void Status(NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
		{
			NetMsg.Get("starbase/status", success, error);
		}

		public static void RefreshTimer(NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
		{
			NetMsg.Get("starbase/refresh_timer", success, error);
		}

		public static void Donate(long roomId, long itemId, int quantity, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
		{
			NetMsg.Post("starbase/donate", success, error,
				"room_id", roomId.ToString(),
				"item_id", itemId.ToString(),
				"quantity", quantity.ToString());
		}

		public static void PurchaseDonationLimitReset(NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
		{
			NetMsg.Post("starbase/purchase_donation_limit_reset", success, error);
		}

		/// <summary>
		/// Starting and completing an upgrade take the room type id, not the room id that Donate
		/// and PurchaseSpeedUp take.
		/// </summary>
		public static void StartUpgrade(int roomTypeId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
		{
			NetMsg.Post("starbase/start_upgrade", success, error,
				"room_type_id", roomTypeId.ToString());
		}

		public static void CompleteUpgrade(int roomTypeId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
		{
			NetMsg.Post("starbase/complete_upgrade", success, error,
				"room_type_id", roomTypeId.ToString());
		}

		/// <summary>
		/// A null room name is sent as an empty string rather than left out.
		/// </summary>
		public static void PurchaseSpeedUp(long roomId, string roomName, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
		{
			NetMsg.Post("starbase/purchase_speed_up", success, error,
				"room_id", roomId.ToString(),
				"room_name", roomName ?? string.Empty);
		}

		/// <summary>
		/// The flag travels as the lowercase text true or false.
		/// </summary>
		public static void SetRecommended(bool recommended, long roomId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
		{
			NetMsg.Post("starbase/set_recommended", success, error,
				"room_id", roomId.ToString(),
				"recommended", recommended ? "true" : "false");
		}
	}
}
