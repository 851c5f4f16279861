/*
 * An immutable record of a paid store purchase. PaymentService sends it to the server for
 * fulfillment, and TransactionManager keeps it on the device until that succeeds. Values come from
 * the public constructor or from Serialize, which reads and writes every field under short JSON
 * keys. The private parameterless constructor leaves every field at its default. The properties
 * only expose the fields.
 */
using static JsonSerializable;

namespace TalreRia.Payments
{
	public class CompletedTransaction : ISerializable
	{
		private long _txid;
		private string _receipt;
		private string _priceInLocalCurrency;
		private string _isoCurrencySymbol;
		private string _listingSymbol;
		private string _skuSymbol;
		private bool _withCoupon;

		private CompletedTransaction()
		{
		}

		public CompletedTransaction(long txid, string receipt, string priceInLocalCurrency, string isoCurrencySymbol, string listingSymbol, string skuSymbol, bool withCoupon)
		{
			_txid = txid;
			_receipt = receipt;
			_priceInLocalCurrency = priceInLocalCurrency;
			_isoCurrencySymbol = isoCurrencySymbol;
			_listingSymbol = listingSymbol;
			_skuSymbol = skuSymbol;
			_withCoupon = withCoupon;
		}

		public long Txid
		{
			get { return _txid; }
		}

		public string Receipt
		{
			get { return _receipt; }
		}

		public string PriceInLocalCurrency
		{
			get { return _priceInLocalCurrency; }
		}

		public string IsoCurrencySymbol
		{
			get { return _isoCurrencySymbol; }
		}

		public string ListingSymbol
		{
			get { return _listingSymbol; }
		}

		public string SKUSymbol
		{
			get { return _skuSymbol; }
		}

		public bool WithCoupon
		{
			get { return _withCoupon; }
		}

		public void Serialize(IStreamSerializer s)
		{
			// Renaming a key changes the JSON that this type reads and writes.
			s.Serialize("txid", ref _txid);
			s.Serialize("receipt", ref _receipt);
			s.Serialize("price", ref _priceInLocalCurrency);
			s.Serialize("currency", ref _isoCurrencySymbol);
			s.Serialize("listing", ref _listingSymbol);
			s.Serialize("sku", ref _skuSymbol);
			s.Serialize("with_coupon", ref _withCoupon);
		}
	}
}
