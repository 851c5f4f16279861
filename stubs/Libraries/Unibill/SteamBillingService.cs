// Stands in for the Unibill in-app purchase library: Unibill.Impl.SteamBillingService and IPriceDictionary. The game hands it its Steam payment server (the game's Unibill.Impl.ISteamIAPServer, which this library cannot name, so it is held as an object); with no Steam client on this machine nothing is bought through it.
using System.Collections.Generic;

namespace Unibill.Impl
{
	public static class SteamBillingService
	{
		public static object SteamPaymentService { get; set; }
	}

	public interface IPriceDictionary
	{
		bool TryGetPrice(string productId, out decimal price);
	}
}
