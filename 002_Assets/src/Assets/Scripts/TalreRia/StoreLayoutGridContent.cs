/*
 * Describes one piece of store content as read from JSON: display text and images, lock state,
 * amount, cost and what it sells. Serialize maps each field to its snake_case key, with gameItem
 * under game_item and LockPrereq.failMessage under fail_message, so renaming a key stops stored
 * data from being read. The Reward property picks the sold item from gameItem or from offer,
 * depending on action_type.
 */
using static JsonSerializable;

namespace TalreRia
{
	public sealed class StoreLayoutGridContent : ISerializable
	{
		/// <summary>
		/// Holds only the message stored under fail_message.
		/// </summary>
		public sealed class LockPrereq : ISerializable
		{
			public string failMessage;

			public void Serialize(IStreamSerializer s)
			{
				s.Serialize("fail_message", ref failMessage);
			}
		}

		/// <summary>
		/// A bundle's own price, kept apart from the content's top-level cost.
		/// </summary>
		public sealed class ItemBundle : ISerializable
		{
			public CurrencyAmount cost;

			public void Serialize(IStreamSerializer s)
			{
				s.Serialize("cost", ref cost);
			}
		}

		public string symbol;
		public string action_type;
		public bool locked;
		public LockPrereq lock_prereq;
		public int amount;
		public ImageRef image;
		public ImageRef image_2;
		public ImageRef image_3;
		public string title;
		public string subtitle;
		public string title_2;
		public string subtitle_2;
		public string bonus_text;
		public string bonus_text_2;
		public string bonus_text_3;
		public string bonus_text_4;
		public string info;
		public string info_text;
		public CurrencyAmount cost;
		public Reward gameItem;
		public ItemBundle bundle;
		public Offer offer;

		// The reward the content shows: the game item it sells, or the one of the offer it sells.
		public Reward Reward
		{
			get
			{
				// Trace: action_type "game_item" returns gameItem even when it is null. Any other
				// type, null included, falls through to offer.gameItem, and with no offer the
				// result is null.
				if (action_type == "game_item")
				{
					return gameItem;
				}
				if (offer != null)
				{
					return offer.gameItem;
				}
				return null;
			}
		}

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("symbol", ref symbol);
			s.Serialize("action_type", ref action_type);
			s.Serialize("locked", ref locked);
			s.Serialize("lock_prereq", ref lock_prereq);
			s.Serialize("amount", ref amount);
			s.Serialize("image", ref image);
			s.Serialize("image_2", ref image_2);
			s.Serialize("image_3", ref image_3);
			s.Serialize("title", ref title);
			s.Serialize("subtitle", ref subtitle);
			s.Serialize("title_2", ref title_2);
			s.Serialize("subtitle_2", ref subtitle_2);
			s.Serialize("bonus_text", ref bonus_text);
			s.Serialize("bonus_text_2", ref bonus_text_2);
			s.Serialize("bonus_text_3", ref bonus_text_3);
			s.Serialize("bonus_text_4", ref bonus_text_4);
			s.Serialize("info", ref info);
			s.Serialize("info_text", ref info_text);
			s.Serialize("cost", ref cost);
			s.Serialize("game_item", ref gameItem);
			s.Serialize("bundle", ref bundle);
			s.Serialize("offer", ref offer);
		}
	}
}
