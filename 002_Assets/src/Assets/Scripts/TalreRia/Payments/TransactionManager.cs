/*
 * Tracks purchases from begin to server fulfillment. BeginPurchase gets a txid,
 * AddToPendingPurchases keeps it in memory under its SKU, and PopFromPendingPurchases hands it
 * back when the store reports on that SKU. A paid transaction goes through
 * AddToPendingFulfillment, which writes it to PlayerPrefs before Fulfill sends it. Only a
 * successful fulfill removes it from PlayerPrefs. Initialize creates the service and resends every
 * stored transaction, so nothing reaches the server before it runs.
 */
using System;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

namespace TalreRia.Payments
{
	public class TransactionManager
	{
		public class PendingPurchase
		{
			public long Txid;
			public string ListingSymbol;
			public string SkuSymbol;
		}

		// Paid transactions wait here, on the device, until the server has delivered them, so a crash or restart loses none.
		private const string UnfulfilledKey = "payments.unfulfilled";

		/// <summary>
		/// Created on first access to instance.
		/// </summary>
		private static TransactionManager sInstance;

		private readonly List<PendingPurchase> _pendingPurchases = new List<PendingPurchase>();
		private PaymentService _paymentService;

		public event Action<CompletedTransaction> OnFulfillmentComplete;
		public event Action<ErrorCode, CompletedTransaction> OnFulfillmentFailed;

		public static TransactionManager instance
		{
			get
			{
				if (sInstance == null)
				{
					sInstance = new TransactionManager();
				}
				return sInstance;
			}
		}

		public static void Reset()
		{
			// The next access builds a fresh manager with no service and no pending purchases;
			// transactions stored in PlayerPrefs remain.
			sInstance = null;
		}

		public PaymentService paymentService
		{
			get { return _paymentService; }
		}

		public void Initialize(string serverURL, long customerId, string projectId)
		{
			_paymentService = new PaymentService(serverURL, customerId, projectId);
			// Retries every transaction saved by an earlier run; results arrive later through the
			// two events.
			foreach (var transaction in LoadUnfulfilled().UnfulfilledTransactions)
			{
				Fulfill(transaction);
			}
		}

		public void BeginPurchase(string listingSymbol, Action<long> onSuccess, Action<ErrorCode> onError)
		{
			if (_paymentService == null)
			{
				// onError must not be null here.
				onError(new ErrorCode(ERROR_CODE.UNSUPPORTED));
				return;
			}
			_paymentService.BeginTransaction(listingSymbol, onSuccess, onError);
		}

		public void AddToPendingPurchases(long txid, string listingSymbol, string skuSymbol)
		{
			_pendingPurchases.Add(new PendingPurchase { Txid = txid, ListingSymbol = listingSymbol, SkuSymbol = skuSymbol });
		}

		public PendingPurchase PopFromPendingPurchases(string skuSymbol)
		{
			// Takes the first purchase with this SKU, so two purchases with the same SKU come back
			// oldest first.
			int index = _pendingPurchases.FindIndex(purchase => purchase.SkuSymbol == skuSymbol);
			if (index < 0)
			{
				// When nothing is pending, Txid -1 comes back, and FailPurchase and CancelPurchase
				// treat it as nothing to report to the server.
				return new PendingPurchase { Txid = -1, ListingSymbol = string.Empty, SkuSymbol = skuSymbol };
			}
			PendingPurchase found = _pendingPurchases[index];
			_pendingPurchases.RemoveAt(index);
			return found;
		}

		public void AddToPendingFulfillment(CompletedTransaction transaction)
		{
			var unfulfilled = LoadUnfulfilled().UnfulfilledTransactions;
			// A stored entry with the same txid is replaced, and the list is saved before the
			// server is contacted, so a crash mid-request leaves it for the next Initialize.
			unfulfilled.RemoveAll(t => t.Txid == transaction.Txid);
			unfulfilled.Add(transaction);
			SaveUnfulfilled(unfulfilled);
			Fulfill(transaction);
		}

		public void FailPurchase(long txid, string error, string skuSymbol, Action onSuccess, Action<ErrorCode> onError)
		{
			// A negative txid or a missing service counts as done at once; onSuccess must not be
			// null.
			if (txid < 0 || _paymentService == null)
			{
				onSuccess();
				return;
			}
			_paymentService.FailTransaction(txid, error, skuSymbol, onSuccess, onError);
		}

		public void CancelPurchase(long txid, Action onSuccess, Action<ErrorCode> onError)
		{
			if (txid < 0 || _paymentService == null)
			{
				onSuccess();
				return;
			}
			_paymentService.CancelTransaction(txid, onSuccess, onError);
		}

		private void Fulfill(CompletedTransaction transaction)
		{
			if (_paymentService == null)
			{
				// Nothing is sent, but the transaction stays stored for the next Initialize.
				return;
			}
			_paymentService.FulfillTransaction(transaction, () =>
			{
				// Reloads from PlayerPrefs instead of reusing a list, so entries saved while this
				// request was out are kept.
				var unfulfilled = LoadUnfulfilled().UnfulfilledTransactions;
				unfulfilled.RemoveAll(t => t.Txid == transaction.Txid);
				SaveUnfulfilled(unfulfilled);
				if (OnFulfillmentComplete != null)
				{
					OnFulfillmentComplete(transaction);
				}
			}, error =>
			{
				// Failure leaves the transaction stored for a later retry.
				if (OnFulfillmentFailed != null)
				{
					OnFulfillmentFailed(error, transaction);
				}
			});
		}

		private static UnfulfilledTransactionList LoadUnfulfilled()
		{
			var list = new UnfulfilledTransactionList();
			// Stored text that does not parse to a JSON object gives an empty list.
			var data = Json.Deserialize(PlayerPrefs.GetString(UnfulfilledKey)) as Dictionary<string, object>;
			if (data != null)
			{
				JsonSerializable.Deserialize(list, data);
			}
			return list;
		}

		private static void SaveUnfulfilled(List<CompletedTransaction> transactions)
		{
			var list = new UnfulfilledTransactionList(transactions);
			PlayerPrefs.SetString(UnfulfilledKey, Json.Serialize(JsonSerializable.Serialize(list)));
			// Written to disk at once, so the list survives a crash right after.
			PlayerPrefs.Save();
		}
	}
}
