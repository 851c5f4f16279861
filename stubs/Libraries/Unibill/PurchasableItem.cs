// Stands in for the Unibill in-app purchase library: its PurchasableItem, a product of the store, under the namespace the game names it by (TalreRia.Payments.PurchasableItem). A product the device's app store sells has its price there and is available to buy; any other has no price and is not.
using System.Globalization;

namespace TalreRia.Payments
{
	public class PurchasableItem
	{
		public PurchasableItem(string id)
		{
			Id = id;
			isoCurrencySymbol = string.Empty;
		}

		internal PurchasableItem(string id, decimal price, string isoCurrency)
		{
			Id = id;
			AvailableToPurchase = true;
			isoCurrencySymbol = isoCurrency;
			priceInLocalCurrency = price;
			// Always en-US text here; Unibill gets it from the store.
			localizedPriceString = price.ToString("C", CultureInfo.GetCultureInfo("en-US"));
		}

		public string Id { get; private set; }

		public bool AvailableToPurchase { get; private set; }

		public string isoCurrencySymbol { get; private set; }

		public decimal priceInLocalCurrency { get; private set; }

		public string localizedPriceString { get; private set; }
	}
}
