/*
 * Talks to the payment server's object/payment endpoint with form-encoded POSTs covering the
 * purchase lifecycle. A transaction is begun to get a txid and then fulfilled, failed or cancelled
 * by that txid; Steam orders are started and confirmed the same way. Every call goes through Post,
 * which adds the default headers and, when a token is loaded, an Authorization header. Post runs
 * HandleRequest as a coroutine on the object from GetResponseHandler. HandleRequest hands any JSON
 * object to the per-call lambda, which judges success by "txid", "order_id" or "success";
 * transport errors and unreadable bodies become PAYMENT_PROCESS_FAILED.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Text;
using MiniJSON;
using UnityEngine;
using ZentaLor;

namespace TalreRia.Payments
{
	public class PaymentService : PlatformService
	{
		public static string TimeOverride;

		private readonly string _paymentEndpoint;
		private readonly Dictionary<string, string> _defaultHeaders;

		public PaymentService(string serverURL, long customerId, string projectId)
		{
			// serverURL is a bare prefix and needs its own trailing slash; paths join later with
			// "/", as in .../object/payment/transaction/42/fulfill.
			_paymentEndpoint = string.Format("{0}object/payment", serverURL);
			_defaultHeaders = new Dictionary<string, string>
			{
				{ "Content-Type", "application/x-www-form-urlencoded" },
				{ "Accept", "application/json" },
				{ "X-KS-CLIENTID", customerId.ToString(CultureInfo.InvariantCulture) },
				{ "X-KS-PROJECTID", projectId ?? string.Empty },
				{ "X-KS-PROJECTVER", "1" }
			};
		}

		public void BeginTransaction(string listingSymbol, Action<long> onSuccess, Action<ErrorCode> onError)
		{
			var form = new NameValueCollection { { "listing", listingSymbol } };
			Post("transaction/begin", form, result =>
			{
				object txid;
				if (result.TryGetValue("txid", out txid))
				{
					// The txid may arrive as a number or a numeric string; onSuccess must not be
					// null, while onError may be.
					onSuccess(Convert.ToInt64(txid, CultureInfo.InvariantCulture));
				}
				else if (onError != null)
				{
					onError(new ErrorCode(ERROR_CODE.PAYMENT_PROCESS_FAILED));
				}
			}, onError);
		}

		public void FulfillTransaction(CompletedTransaction transaction, Action onSuccess, Action<ErrorCode> onError)
		{
			var form = new NameValueCollection
			{
				{ "listing", transaction.ListingSymbol },
				{ "sku", transaction.SKUSymbol },
				{ "receipt", transaction.Receipt },
				{ "price", transaction.PriceInLocalCurrency },
				{ "currency", transaction.IsoCurrencySymbol },
				{ "coupon", transaction.WithCoupon ? "1" : "0" }
			};
			// The txid goes into the path, and the coupon flag is sent as 1 or 0.
			Post(string.Format("transaction/{0}/fulfill", transaction.Txid), form, result => Succeeded(result, onSuccess, onError), onError);
		}

		public void FailTransaction(long txid, string error, string skuSymbol, Action onSuccess, Action<ErrorCode> onError)
		{
			var form = new NameValueCollection { { "error", error }, { "sku", skuSymbol } };
			Post(string.Format("transaction/{0}/fail", txid), form, result => Succeeded(result, onSuccess, onError), onError);
		}

		public void CancelTransaction(long txid, Action onSuccess, Action<ErrorCode> onError)
		{
			Post(string.Format("transaction/{0}/cancel", txid), new NameValueCollection(), result => Succeeded(result, onSuccess, onError), onError);
		}

		public void StartSteamPurchase(string itemId, string description, Action<bool, ulong> callback)
		{
			var form = new NameValueCollection { { "item", itemId }, { "description", description } };
			Post("steam/start", form, result =>
			{
				object orderId;
				bool started = result.TryGetValue("order_id", out orderId);
				// order_id is converted only when present; a missing key and a failed request both
				// report (false, 0).
				callback(started, started ? Convert.ToUInt64(orderId, CultureInfo.InvariantCulture) : 0UL);
			}, error => callback(false, 0UL));
		}

		public void ConfirmSteamPurchase(ulong orderId, Action<bool> callback)
		{
			Post(string.Format("steam/{0}/confirm", orderId), new NameValueCollection(), result => callback(IsSuccess(result)), error => callback(false));
		}

		private static bool IsSuccess(Dictionary<string, object> result)
		{
			object success;
			// A missing key is false; the value may be a boolean or a string such as "true".
			return result.TryGetValue("success", out success) && Convert.ToBoolean(success, CultureInfo.InvariantCulture);
		}

		private static void Succeeded(Dictionary<string, object> result, Action onSuccess, Action<ErrorCode> onError)
		{
			if (IsSuccess(result))
			{
				if (onSuccess != null)
				{
					onSuccess();
				}
			}
			else if (onError != null)
			{
				onError(new ErrorCode(ERROR_CODE.PAYMENT_PROCESS_FAILED));
			}
		}

		private void Post(string path, NameValueCollection form, Action<Dictionary<string, object>> onSuccess, Action<ErrorCode> onError)
		{
			// Headers are copied per request, so Authorization never lands in the shared defaults,
			// and the token is read at send time.
			var headers = new Dictionary<string, string>(_defaultHeaders);
			if (AccessToken.IsTokenLoaded)
			{
				headers["Authorization"] = AccessToken.TokenInstance.Token.GenerateRawAuthorizationHeader();
			}
			var request = new WWW(string.Format("{0}/{1}", _paymentEndpoint, path), Encoding.UTF8.GetBytes(form.ToQueryString()), headers);
			GetResponseHandler().StartCoroutine(HandleRequest(request, onSuccess, onError));
		}

		private IEnumerator HandleRequest(WWW request, Action<Dictionary<string, object>> onSuccess, Action<ErrorCode> onError)
		{
			yield return request;

			// Only a JSON object counts as a result; an array or a plain value takes the error
			// path, like a transport failure.
			var result = string.IsNullOrEmpty(request.error) ? Json.Deserialize(request.text) as Dictionary<string, object> : null;
			if (result != null)
			{
				onSuccess(result);
			}
			else
			{
				Debug.LogError("Payment request failed: " + (request.error ?? "unreadable response"));
				if (onError != null)
				{
					onError(new ErrorCode(ERROR_CODE.PAYMENT_PROCESS_FAILED));
				}
			}
		}
	}
}
