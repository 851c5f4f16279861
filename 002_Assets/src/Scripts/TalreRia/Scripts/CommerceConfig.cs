/*
 * Defines the commerce catalogue read through the stream serializer: store fronts, currency
 * bundles and provider SKUs, with each SKU copying its platform product ids out of a nested
 * dictionary into flat fields. CommerceConfig also lets callers rename a store front's symbol and
 * pick which standalone currency bundle to offer for a wanted premium amount. That choice relies
 * on CurrencyBundle.TotalObtain, which sums the bundle's CurrencyAmount entries of one currency
 * type.
 */
using System.Collections.Generic;
using UnityEngine;
using DisruptorUtils;
using static JsonSerializable;

namespace TalreRia
{
	public sealed class SKU : ISerializable 
	{
		public string name;
		public string real_price;

		// Platform specific information.
		public string productid_itunes_sandbox;
		public string productid_itunes_production;
		public string productid_googleplay_production;
		public string productid_facebook_production;
		public string productid_steam;

		/// <summary>
		/// Platform ids arrive nested under "productIds" and are copied into the flat fields
		/// afterwards; a key that is missing leaves its field as it was.
		/// </summary>
		public void Serialize( IStreamSerializer s )
		{
			Dictionary<string,string> productIds = new Dictionary<string, string>();

			s.Serialize("name", ref name);
			s.Serialize("realPrice", ref real_price);
			s.SerializeDictionary("productIds", ref productIds );

			if (productIds != null) {
				string id;
				// The one "itunes" id fills both the sandbox and the production field.
				if (productIds.TryGetValue("itunes", out id)) {
					productid_itunes_production = id;
					productid_itunes_sandbox = id;
				}
				
				if (productIds.TryGetValue("googleplay", out id)) {
					productid_googleplay_production = id;
				}

				if (productIds.TryGetValue("facebook", out id)) {
					productid_facebook_production = id;
				}

				if (productIds.TryGetValue("steam", out id)) {
					productid_steam = id;
				}
			}
		}
	}	

	public sealed class CommerceConfig : ISerializable
	{
		public List<StoreFronts> storeFronts;
		public List<CurrencyBundle> currencyBundles;
		public List<SKU> skus;

	    public void Serialize( IStreamSerializer s )
	    {
            s.SerializeList("store_fronts_v2", ref storeFronts);
            s.SerializeList("currency_bundles", ref currencyBundles);
		    s.SerializeList("provider_skus", ref skus);
	    }

        /// <summary>
        /// Every store front with a matching name gets the new symbol, so duplicates all change;
        /// storeFronts must not be null.
        /// </summary>
        public void ReplaceStorefront(string name, string symbol)
        {
	        for (var i = 0; i < storeFronts.Count; i++)
	        {
	            if (storeFronts[i].name == name)
	            {
                    storeFronts[i].symbol = symbol;
	            }
	        }
        }

        /// <summary>
        /// Returns the bundle with the smallest positive "premium_purchasable" total that still
        /// reaches dilithiumAmount. If no bundle reaches it, the bundle with the largest total is
        /// returned instead. For example, with totals 100, 500 and 1200, a request for 400 returns
        /// the 500 bundle, and a request for 2000 returns the 1200 bundle. The result is null when
        /// no bundle qualifies at all.
        /// </summary>
        public CurrencyBundle FirstAdequateStandaloneBundle(int dilithiumAmount)
        {
            CurrencyBundle bestCandidate = null;
            int bestAmount = 0;

            CurrencyBundle lastChanceCandidate = null;
            int lastChanceAmount = 0;

            for (int i=0; i<currencyBundles.Count; ++i)
            {
                CurrencyBundle cb = currencyBundles[i];

                int amount = cb.TotalObtain("premium_purchasable");
                if (amount <= 0)
                {
                    continue; // wrong kind of bundle.
                }

                // When storeFronts is null the store-front check is skipped, so any bundle with
                // premium currency qualifies.
                if (storeFronts != null)
                {
                    // A bundle counts only if a store front named "standalone_" plus the bundle
                    // symbol exists, for example "standalone_gems_small" for the symbol
                    // "gems_small".
                    string frontName = "standalone_" + cb.symbol;
                    StoreFronts front = storeFronts.Find(delegate (StoreFronts arg) { return arg.name == frontName; });
                    if (front == null)
                    {
                        continue; // no store front to use it.
                    }
                }

                // The comparison is strict, so among equal amounts the first bundle in the list is
                // kept.
                if ((lastChanceCandidate == null) || (amount > lastChanceAmount))
                {
                    // as a fallback, remember the one with the largest amount of
                    // dilithium.
                    lastChanceCandidate = cb;
                    lastChanceAmount = amount;
                }

                if (amount >= dilithiumAmount)
                {
                    // the player has less dilithium than we want them to have, so see if this amount suffices.
                    // and if it's better than the candidate we got.
                    if ((bestCandidate == null) || (amount < bestAmount))
                    {
                        bestCandidate = cb;
                        bestAmount = amount;
                    }
                }
            }

            if (bestCandidate != null)
            {
                return bestCandidate;
            }

            return lastChanceCandidate;
        }
	}

	/// <summary>
	/// Featured offers.
	/// </summary>
	public sealed class FeaturedOffer : ISerializable
	{
		public StoreLayoutGridContent offer;
		public Offer status;
		
		#region Serialization
		
		/// <summary>
		/// Reads or writes the grid content and its offer status under the "offer" and "status"
		/// keys.
		/// </summary>
		public void Serialize( IStreamSerializer s )
		{
			s.Serialize( "offer", ref this.offer );
			s.Serialize( "status", ref this.status );
		}
		
		#endregion
	}
	

	/// <summary>
	/// Bundle of currency offerings.
	/// </summary>
	public sealed class CurrencyBundle : ISerializable
	{
		public string symbol;
		public CurrencyAmount[] obtain;
		
		public string bluesnap_contract_sandbox;
		public string bluesnap_contract_production;
        public string productid_ios_sandbox;
        public string productid_ios_production;
        public string productid_am_production;
        public string productid_facebook_production;
        public string productid_steam;
		public string real_price;

        /// <summary>
        /// Each JSON key matches its field name except "obtain", which is serialized as an array of
        /// CurrencyAmount.
        /// </summary>
        public void Serialize( IStreamSerializer s )
        {
			s.Serialize( "symbol", ref this.symbol );
			s.SerializeArray( "obtain", ref this.obtain );
			
			s.Serialize( "bluesnap_contract_sandbox", ref this.bluesnap_contract_sandbox );
			s.Serialize( "bluesnap_contract_production", ref this.bluesnap_contract_production );
            s.Serialize( "productid_ios_sandbox", ref this.productid_ios_sandbox );
            s.Serialize( "productid_ios_production", ref this.productid_ios_production );
            s.Serialize( "productid_am_production", ref this.productid_am_production );
            s.Serialize( "productid_facebook_production", ref this.productid_facebook_production );
            s.Serialize( "productid_steam", ref this.productid_steam );
			s.Serialize( "real_price", ref this.real_price );
        }

        /// <summary>
        /// Adds up the amounts of every entry whose type equals currencyType exactly, and returns 0
        /// when none match; obtain must be non-null.
        /// </summary>
        public int TotalObtain(string currencyType)
        {
            int amount = 0;
            for (int i=0; i<obtain.Length; ++i)
            {
                if (obtain[i].currency_type == currencyType)
                {
                    amount += obtain[i].amount;
                }
            }

            return amount;
        }
    }	

    /// <summary>
    /// Currency tuple.
    /// </summary>
    public sealed class CurrencyAmount : ISerializable
    {
        public string currency_type;
        public int amount;

        /// <summary>
        /// These defaults stand until Serialize assigns values.
        /// </summary>
        public CurrencyAmount()
        {
            this.amount = 0;
            this.currency_type = "Nonpremium";
        }
	
		/// <summary>
        /// Currency type is a structured string composed of a dimension (premium, nonpremium, coupon)
        /// and a display name (dilithium, creds, speedups, etc). Must match what's inserted in the 
        /// Metadata.
		/// </summary>
        public void Serialize( IStreamSerializer s )
        {
			s.Serialize( "currency", ref this.currency_type );
            s.Serialize( "amount", ref this.amount );
        }
		
		/// <summary>
		/// The test is an exact, case-sensitive comparison with the whole type string.
		/// </summary>
		public bool IsCoupon()
		{
			return this.currency_type == "coupon";
		}
    }
}
