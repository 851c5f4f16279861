/*
 * Serves Unibill's Steam purchase calls through the game's PaymentService, with a price table
 * built once from the SKU list. Only SKUs with a Steam product id and a real_price that parses in
 * invariant culture get a price. That table gates startPurchase and answers price lookups, while
 * confirmation goes straight to the server.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Unibill.Impl;

namespace TalreRia.Payments.Steam
{
	public class SteamIAP : ISteamIAPServer
	{
		private const string PriceCurrency = "USD";

		/// <summary>
		/// Wraps the same dictionary the outer class fills, not a copy.
		/// </summary>
		private class PriceDictionary : IPriceDictionary
		{
			private readonly Dictionary<string, decimal> _prices;

			public PriceDictionary(Dictionary<string, decimal> prices)
			{
				_prices = prices;
			}

			public bool TryGetPrice(string productId, out decimal price)
			{
				return _prices.TryGetValue(productId, out price);
			}
		}

		private readonly PaymentService _paymentService;
		private readonly Dictionary<string, decimal> _prices = new Dictionary<string, decimal>();

		public SteamIAP(PaymentService paymentService, List<SKU> skus)
		{
			_paymentService = paymentService;
			foreach (var sku in skus)
			{
				decimal price;
				// Example: real_price "4.99" parses to 4.99; a later SKU with the same Steam id
				// overwrites the earlier price.
				if (!string.IsNullOrEmpty(sku.productid_steam) && decimal.TryParse(sku.real_price, NumberStyles.Number, CultureInfo.InvariantCulture, out price))
				{
					_prices[sku.productid_steam] = price;
				}
			}
		}

		public void retrieveCurrencyInformation(Action<bool, string, IPriceDictionary> callback)
		{
			// Success is reported only when at least one price was parsed; the currency is always
			// USD.
			callback(_prices.Count > 0, PriceCurrency, new PriceDictionary(_prices));
		}

		public void startPurchase(string itemID, string description, Action<bool, ulong> callback)
		{
			// Unknown items are refused locally with (false, 0), without contacting the server.
			if (_paymentService == null || !_prices.ContainsKey(itemID))
			{
				callback(false, 0UL);
				return;
			}
			_paymentService.StartSteamPurchase(itemID, description, callback);
		}

		public void confirmPurchase(ulong orderID, Action<bool> callback)
		{
			if (_paymentService == null)
			{
				callback(false);
				return;
			}
			_paymentService.ConfirmSteamPurchase(orderID, callback);
		}

		// Steam takes prices in cents.
		public int getPriceForSymbol(string symbol)
		{
			decimal price;
			// Rounds with decimal's default to-even rule: 4.99 gives 499, 0.125 gives 12, and an
			// unknown symbol gives 0.
			return _prices.TryGetValue(symbol, out price) ? (int)Math.Round(price * 100m) : 0;
		}
	}
}
