/*
 * Describes a purchasable offer: currency bundle, cost, purchase limit and remaining count, time
 * left read from seconds_remain into a Timestamp, and a single reward or a list of rewards, all
 * mapped in one Serialize call.
 */
using System.Collections.Generic;
using static JsonSerializable;

namespace TalreRia
{
	public sealed class Offer : ISerializable
	{
		public string currency_bundle;
		public CurrencyAmount cost;
		public int purchase_limit;
		public int purchase_avail;
		public Timestamp timeSecondsRemain;
		public Reward gameItem;
		public List<Reward> gameItems;

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("currency_bundle", ref currency_bundle);
			s.Serialize("cost", ref cost);
			s.Serialize("purchase_limit", ref purchase_limit);
			s.Serialize("purchase_avail", ref purchase_avail);
			s.SerializeTimestamp("seconds_remain", ref timeSecondsRemain);
			s.Serialize("game_item", ref gameItem);
			s.SerializeList("game_items", ref gameItems);
		}
	}
}
