/// <summary>
/// Sends store and purchase requests to the server's commerce endpoints, each handing the caller's
/// success and error callbacks to NetMsg. The four buy methods share Purchase, which posts the
/// symbol, the gift flag as true or false and, only when a non-empty layout name is given, the
/// layout; the offer v2 purchase never sends a layout. Exchange turns each currency into its wire
/// name through StringForCurrency, where any currency outside its switch becomes invalid. Store
/// layout reads are GETs; every other call is a POST.
/// </summary>
public static class CommerceMessages
{
	public static void GetStoreLayout(string layoutName, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Get("commerce/store_layout", success, error,
			"layout", layoutName);
	}

	public static void RefreshStoreLayout(string layoutName, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post("commerce/refresh_store_layout", success, error,
			"layout", layoutName);
	}

	public static void ExecuteItemBundlePurchase(string symbol, bool isGift, string parentLayoutName, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		Purchase("commerce/buy_item_bundle", symbol, isGift, parentLayoutName, success, error);
	}

	public static void ExecuteDirectOfferPurchase(string symbol, bool isGift, string parentLayoutName, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		Purchase("commerce/buy_direct_offer", symbol, isGift, parentLayoutName, success, error);
	}

	public static void ExecuteGameItemPurchase(string symbol, bool isGift, string parentLayoutName, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		Purchase("commerce/buy_game_item", symbol, isGift, parentLayoutName, success, error);
	}

	public static void ExecuteOfferV2Purchase(string symbol, bool isGift, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		Purchase("commerce/buy_offer_v2", symbol, isGift, null, success, error);
	}

	public static void ExecuteEntitlementCurrencyPurchase(string symbol, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post("commerce/buy_with_entitlement", success, error,
			"symbol", symbol);
	}

	public static void ExecuteExchange(Currency source, Currency target, int count, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post("commerce/exchange", success, error,
			"source", StringForCurrency(source),
			"target", StringForCurrency(target),
			"count", count.ToString());
	}

	public static void ClaimMonthlyCardReward(NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error, string key)
	{
		NetMsg.Post("commerce/claim_monthly_card_reward", success, error,
			"key", key);
	}

	private static void Purchase(string url, string symbol, bool isGift, string parentLayoutName, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Builder builder = NetMsg.Post(url)
			.OnSuccess(success)
			.OnError(error)
			.Param("symbol", symbol)
			.Param("gift", isGift ? "true" : "false");
		if (!string.IsNullOrEmpty(parentLayoutName))
		{
			builder.Param("layout", parentLayoutName);
		}
		builder.Send();
	}

	internal static string StringForCurrency(Currency currency)
	{
		switch (currency)
		{
			case Currency.Nonpremium:
				return "nonpremium";
			case Currency.PremiumEarnable:
				return "premium_earnable";
			case Currency.PremiumPurchasable:
				return "premium_purchasable";
			case Currency.Honor:
				return "honor";
			case Currency.Energy:
				return "energy";
			case Currency.CadetTickets:
				return "cadet_tickets";
			case Currency.PvpTickets:
				return "pvp_tickets";
			case Currency.EventTickets:
				return "event_tickets";
			case Currency.Intel:
				return "intel";
			case Currency.ShuttleRentalTokens:
				return "shuttle_rental_tokens";
			default:
				return "invalid";
		}
	}
}
