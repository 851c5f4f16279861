// Stands in for the Unibill in-app purchase library (Unibill.Unibiller): the store behind the game's real-money purchases. A product the device's app store sells (Unibiller.StockProduct, by its store id: the Player stocks the products the game server names) has its price in US dollars; no one pays here: every purchase is refused as cancelled by the user, unless a test has paid for it with Unibiller.PayNextPurchase.
using System;
using System.Collections.Generic;
using TalreRia.Payments;

namespace Unibill
{
	public static class Unibiller
	{
		static readonly List<PurchasableItem> sItems = new List<PurchasableItem>();
		static readonly Dictionary<string, string> sPaidByTest = new Dictionary<string, string>();
		static readonly Dictionary<string, decimal> sStorePrices = new Dictionary<string, decimal>();

		public static event Action<UnibillState> onBillerReady;
		public static event Action<bool> onTransactionsRestored;
		public static event Action<PurchaseFailedEvent> onPurchaseFailed;
		public static event Action<PurchaseEvent> onPurchaseCompleteEvent;
		public static event Action<PurchasableItem> onPurchaseDeferred;
		public static event Action<PurchasableItem> onPurchaseRefunded;
		public static event Action<PurchaseEvent> onPurchaseBegun;

		public static bool Initialised { get; private set; }

		// a new run starts with a biller not yet initialised, as a restarted app does
		static Unibiller()
		{
			UnityEngine.EngineLoop.onReset += () =>
			{
				sItems.Clear();
				sPaidByTest.Clear();
				sStorePrices.Clear();
				Initialised = false;
				onBillerReady = null;
				onTransactionsRestored = null;
				onPurchaseFailed = null;
				onPurchaseCompleteEvent = null;
				onPurchaseDeferred = null;
				onPurchaseRefunded = null;
				onPurchaseBegun = null;
			};
		}

		public static PurchasableItem[] AllPurchasableItems
		{
			get { return sItems.ToArray(); }
		}

		public static void Initialise(List<ProductDefinition> products)
		{
			sItems.Clear();
			foreach (var product in products)
			{
				decimal price;
				sItems.Add(product.StoreSpecificId != null && sStorePrices.TryGetValue(product.StoreSpecificId, out price) ? new PurchasableItem(product.Id, price, "USD") : new PurchasableItem(product.Id));
			}
			Initialised = true;
			if (onBillerReady != null)
			{
				onBillerReady(UnibillState.SUCCESS);
			}
		}

		public static PurchasableItem GetPurchasableItemById(string id)
		{
			return sItems.Find(item => item.Id == id);
		}

		// The device's app store sells this product (its store id) at this price.
		public static void StockProduct(string storeSpecificId, decimal price)
		{
			sStorePrices[storeSpecificId] = price;
		}

		// A test's own call: the next purchase of this product is paid, and the store answers with this receipt.
		public static void PayNextPurchase(string productId, string receipt)
		{
			sPaidByTest[productId] = receipt;
		}

		public static void initiatePurchase(string productId, string developerPayload = "")
		{
			var item = GetPurchasableItemById(productId);
			if (item == null)
			{
				if (onPurchaseFailed != null)
				{
					onPurchaseFailed(new PurchaseFailedEvent(new PurchasableItem(productId), PurchaseFailureReason.ProductUnavailable, "Unknown product: " + productId));
				}
				return;
			}
			string receipt;
			if (sPaidByTest.TryGetValue(productId, out receipt))
			{
				sPaidByTest.Remove(productId);
				if (onPurchaseCompleteEvent != null)
				{
					onPurchaseCompleteEvent(new PurchaseEvent(item, receipt));
				}
				return;
			}
			if (onPurchaseFailed != null)
			{
				onPurchaseFailed(new PurchaseFailedEvent(item, PurchaseFailureReason.UserCancelled, "The purchase was not paid"));
			}
		}

		public static void restoreTransactions()
		{
			// Succeeds at once and restores nothing here, unlike Unibill, which asks the
			// platform's store and can report failure.
			if (onTransactionsRestored != null)
			{
				onTransactionsRestored(true);
			}
		}
	}

	public enum UnibillState
	{
		SUCCESS,
		CRITICAL_ERROR
	}

	public enum PurchaseType
	{
		Consumable
	}

	public enum BillingPlatform
	{
		GooglePlay,
		AppleAppStore,
		WindowsStore,
		Facebook,
		SteamOrAmazon
	}

	public enum PurchaseFailureReason
	{
		UserCancelled,
		ProductUnavailable
	}

	public class ProductDefinition
	{
		public ProductDefinition(string id, string storeSpecificId, PurchaseType type)
		{
			Id = id;
			StoreSpecificId = storeSpecificId;
			Type = type;
			Details = new Dictionary<string, object>();
		}

		public string Id { get; private set; }

		public string StoreSpecificId { get; private set; }

		public PurchaseType Type { get; private set; }

		public Dictionary<string, object> Details { get; private set; }
	}

	public class PurchaseEvent
	{
		public PurchaseEvent(PurchasableItem purchasedItem, string receipt)
		{
			PurchasedItem = purchasedItem;
			Receipt = receipt;
		}

		public PurchasableItem PurchasedItem { get; private set; }

		public string Receipt { get; private set; }
	}

	public class PurchaseFailedEvent
	{
		public PurchaseFailedEvent(PurchasableItem purchasedItem, PurchaseFailureReason reason, string message)
		{
			PurchasedItem = purchasedItem;
			Reason = reason;
			Message = message;
		}

		public PurchasableItem PurchasedItem { get; private set; }

		public PurchaseFailureReason Reason { get; private set; }

		public string Message { get; private set; }
	}
}
