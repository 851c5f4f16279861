/*
 * Declares a callback-based Steam purchase server contract for currency lookup, purchase start and
 * confirmation, plus a synchronous per-symbol price query.
 */
using System;
using UnityEngine;

namespace Unibill.Impl {
	public interface ISteamIAPServer {
		void retrieveCurrencyInformation(Action<bool, string, IPriceDictionary> callback);
		void startPurchase(string itemID, string description, Action<bool, ulong> callback);
		/// <summary>
		/// The order id is a ulong, the same type that startPurchase passes to its callback.
		/// </summary>
		void confirmPurchase(ulong orderID, Action<bool> callback);
		int getPriceForSymbol(string symbol);
	}
}
