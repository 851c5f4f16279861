// Stands in for the Unibill in-app purchase library: its PurchasableItem, a product of the store, under the namespace the game names it by (TalreRia.Payments.PurchasableItem). With no store account on this machine a product has no store price and is not available to buy.
namespace TalreRia.Payments
{
	public class PurchasableItem
	{
		public PurchasableItem(string id)
		{
			Id = id;
			isoCurrencySymbol = string.Empty;
		}

		public string Id { get; private set; }

		public bool AvailableToPurchase { get; private set; }

		public string isoCurrencySymbol { get; private set; }

		public decimal priceInLocalCurrency { get; private set; }

		public string localizedPriceString { get; private set; }
	}
}
