// Stand-in for the game server and the platform: the store. Buying what a store layout offers (world store_layout
// records: the content's cost is taken and its game item, or the rewards the data names, handed out), currency
// exchange, gifts by entitlement, the Dabo wheel, opened packs, and the platform's payments and commerce offers.
// No payment is ever taken: a real-money transaction is begun, failed or cancelled, and fulfilled only when a test
// has called Purchases.PayNext.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace Stubs.Server.Handlers
{
	public sealed class StoreArea : IArea
	{
		const string GiftPrefix = "gift_direct_game_item:";

		public void Register(GameServer server)
		{
			server.Router.Game("POST", "commerce/buy_item_bundle", BuyItemBundle);
			server.Router.Game("POST", "commerce/buy_direct_offer", BuyDirectOffer);
			server.Router.Game("POST", "commerce/buy_game_item", BuyGameItem);
			server.Router.Game("POST", "commerce/buy_offer_v2", BuyOfferV2);
			server.Router.Game("POST", "commerce/buy_with_entitlement", BuyWithEntitlement);
			server.Router.Game("POST", "commerce/exchange", Exchange);
			server.Router.Game("POST", "commerce/claim_monthly_card_reward", ClaimMonthlyCardReward);
			server.Router.Game("GET", "dabo/view", DaboView);
			server.Router.Game("POST", "dabo/spin", DaboSpin);
			server.Router.Game("POST", "pack/choose", PackChoose);
			server.Router.Platform("POST", "object/payment/transaction/begin", BeginTransaction);
			server.Router.Platform("POST", "object/payment/transaction/{txid}/fulfill", FulfillTransaction);
			server.Router.Platform("POST", "object/payment/transaction/{txid}/fail", EndTransaction);
			server.Router.Platform("POST", "object/payment/transaction/{txid}/cancel", EndTransaction);
			server.Router.Platform("POST", "object/payment/steam/start", SteamStart);
			server.Router.Platform("POST", "object/payment/steam/{order}/confirm", SteamConfirm);
			server.Router.Platform("GET", "object/commerce/{dbid}/offers", Offers);
		}

		// A store layout by its symbol; "faction" is the store of the faction whose home system the player is in (its
		// shop_layout).
		public static JsonObject Layout(Request request, string symbol)
		{
			if (symbol == "faction")
			{
				var system = JsonData.Str(JsonData.Obj(request.Player.Character, "location"), "system");
				symbol = JsonData.Str(request.Player.Store.Find("faction", f => JsonData.Str(f, "home_system") == system), "shop_layout");
			}
			return request.Server.World.Find("store_layout", l => JsonData.Str(l, "symbol") == symbol);
		}

		// The content of a store layout (that layout's, or any's) that the match picks.
		static JsonObject FindContent(Request request, Predicate<JsonObject> match)
		{
			var layoutName = request.Get("layout");
			var named = string.IsNullOrEmpty(layoutName) ? null : Layout(request, layoutName);
			foreach (var layout in request.Server.World.All("store_layout"))
			{
				if (!string.IsNullOrEmpty(layoutName) && layout != named)
				{
					continue;
				}
				foreach (var grid in JsonData.Arr(layout, "grids") ?? new JsonArray())
				{
					foreach (var key in new[] { "primary_content", "secondary_content" })
					{
						var content = JsonData.Obj(grid as JsonObject, key);
						if (content != null && match(content))
						{
							return content;
						}
					}
				}
			}
			return null;
		}

		static Reply UnknownSymbol(string symbol)
		{
			return Reply.Error(404, "symbol", "The store does not sell '" + symbol + "'.");
		}

		// symbol: an item bundle's symbol; its bundle cost buys the rewards it names.
		static Reply BuyItemBundle(Request request)
		{
			var symbol = request.Get("symbol");
			var content = FindContent(request, c => JsonData.Str(c, "action_type") == "item_bundle" && JsonData.Str(c, "symbol") == symbol);
			if (content == null)
			{
				return UnknownSymbol(symbol);
			}
			return Buy(request, symbol, JsonData.Obj(JsonData.Obj(content, "bundle"), "cost"), JsonData.Arr(content, "rewards"));
		}

		// symbol: "<offer symbol>[:<game item hash_key>]"; the offer's cost buys its game item (or the rewards it names).
		static Reply BuyDirectOffer(Request request)
		{
			var symbol = request.Get("symbol") ?? "";
			int colon = symbol.IndexOf(':');
			var offerSymbol = colon < 0 ? symbol : symbol.Substring(0, colon);
			var content = FindContent(request, c => JsonData.Str(c, "action_type") == "offer" && JsonData.Str(c, "symbol") == offerSymbol);
			if (content == null)
			{
				return UnknownSymbol(symbol);
			}
			var offer = JsonData.Obj(content, "offer");
			var rewards = JsonData.Arr(content, "rewards");
			if (rewards == null && JsonData.Obj(offer, "game_item") != null)
			{
				rewards = new JsonArray(JsonData.Obj(offer, "game_item").DeepClone());
			}
			var shown = (JsonObject)content.DeepClone();
			PurchasesLeft(request.Player, shown);
			if (JsonData.Int(offer, "purchase_limit") > 0 && JsonData.Int(JsonData.Obj(shown, "offer"), "purchase_avail") <= 0)
			{
				return Reply.Error(400, "symbol", "'" + offerSymbol + "' is sold out.");
			}
			var reply = Buy(request, offerSymbol, JsonData.Obj(offer, "cost"), rewards);
			if (reply.Status == 200)
			{
				var bought = request.Player.Store.Find("offer_purchase", p => JsonData.Str(p, "symbol") == offerSymbol)
					?? request.Player.Store.Put("offer_purchase", JsonData.Object("symbol", offerSymbol, "count", 0));
				bought["count"] = JsonData.Int(bought, "count") + 1;
			}
			return reply;
		}

		// An offer with a purchase limit shows how many of it the player may still buy (purchase_avail).
		public static void PurchasesLeft(PlayerState player, JsonObject content)
		{
			var offer = JsonData.Obj(content, "offer");
			int limit = JsonData.Int(offer, "purchase_limit");
			if (limit <= 0)
			{
				return;
			}
			var symbol = JsonData.Str(content, "symbol");
			var bought = player.Store.Find("offer_purchase", p => JsonData.Str(p, "symbol") == symbol);
			offer["purchase_avail"] = Math.Max(0, limit - JsonData.Int(bought, "count"));
		}

		// symbol: the hash_key of a content's game item; the content's cost buys it.
		static Reply BuyGameItem(Request request)
		{
			var symbol = request.Get("symbol");
			var content = FindContent(request, c => JsonData.Str(c, "action_type") == "game_item" && JsonData.Str(JsonData.Obj(c, "game_item"), "hash_key") == symbol);
			if (content == null)
			{
				return UnknownSymbol(symbol);
			}
			return Buy(request, symbol, JsonData.Obj(content, "cost"), new JsonArray(JsonData.Obj(content, "game_item").DeepClone()));
		}

		// A gift ("gift" true) spends the player's granted entitlement gift_direct_game_item:<symbol> instead of the cost.
		static Reply Buy(Request request, string symbol, JsonObject cost, JsonArray rewards)
		{
			var holdings = new Holdings(request);
			var actions = new Actions();
			if (request.Bool("gift"))
			{
				if (!TakeEntitlement(request.Player, GiftPrefix + symbol))
				{
					return Reply.Error(400, "gift", "There is no gift of '" + symbol + "' to claim.");
				}
				actions.Update("player", JsonData.Object("id", JsonData.Long(request.Player.Player, "id"), "entitlements", JsonData.Obj(request.Player.Player, "entitlements")));
			}
			else if (!holdings.Pay(cost))
			{
				return Reply.NotEnoughCurrency();
			}
			GiveAll(holdings, rewards);
			return holdings.AddLoot(holdings.AddTo(actions)).Reply();
		}

		// Rewards through Holdings; a pack becomes one of the Character's open_packs to choose from (pack/choose).
		static void GiveAll(Holdings holdings, JsonArray rewards)
		{
			foreach (var node in rewards ?? new JsonArray())
			{
				var reward = node as JsonObject;
				if (JsonData.Str(reward, "type") != "pack")
				{
					holdings.Give(reward);
					continue;
				}
				var character = holdings.Character;
				var packs = JsonData.Arr(character, "open_packs");
				if (packs == null)
				{
					packs = new JsonArray();
					character["open_packs"] = packs;
				}
				long id = 1;
				foreach (var pack in packs)
				{
					id = Math.Max(id, JsonData.Long(pack as JsonObject, "id") + 1);
				}
				packs.Add(JsonData.Object("id", id, "bundle", JsonData.Str(reward, "symbol"), "choices", JsonData.Arr(reward, "choices")));
				holdings.CharacterChanged("open_packs");
				var loot = (JsonObject)reward.DeepClone();
				loot.Remove("choices");
				loot["instance"] = JsonData.Object("bucket", "open_packs", "id", id);
				holdings.Loot.Add(loot);
			}
		}

		static bool TakeEntitlement(PlayerState player, string key)
		{
			var entitlements = JsonData.Obj(player.Player, "entitlements");
			var granted = JsonData.Arr(entitlements, "granted");
			if (granted == null)
			{
				return false;
			}
			foreach (var node in granted)
			{
				var entitlement = node as JsonObject;
				var spec = JsonData.Str(entitlement, "specialization");
				var entitlementKey = string.IsNullOrEmpty(spec) ? JsonData.Str(entitlement, "symbol") : JsonData.Str(entitlement, "symbol") + ":" + spec;
				if (entitlementKey == key)
				{
					granted.Remove(node);
					entitlement["state"] = "claimed";
					var claimed = JsonData.Arr(entitlements, "claimed");
					if (claimed == null)
					{
						claimed = new JsonArray();
						entitlements["claimed"] = claimed;
					}
					claimed.Add(entitlement);
					return true;
				}
			}
			return false;
		}

		// symbol: the offer of a commerce listing; its in-game price buys the rewards it names.
		static Reply BuyOfferV2(Request request)
		{
			var symbol = request.Get("symbol");
			JsonObject listing = null;
			foreach (var store in request.Server.World.All("commerce_store"))
			{
				foreach (var node in JsonData.Arr(store, "listings") ?? new JsonArray())
				{
					if (JsonData.Str(node as JsonObject, "symbol") == symbol)
					{
						listing = (JsonObject)node;
					}
				}
			}
			if (listing == null)
			{
				return UnknownSymbol(symbol);
			}
			var price = JsonData.Obj(JsonData.Obj(listing, "offer"), "price");
			if (JsonData.Str(price, "type") != "in_game_currency")
			{
				return Reply.Error(400, "symbol", "'" + symbol + "' is sold for real money only.");
			}
			return Buy(request, symbol, JsonData.Object("currency", JsonData.Str(price, "symbol"), "amount", JsonData.Int(price, "amount")), JsonData.Arr(listing, "rewards"));
		}

		// symbol: a gift the player was granted (gift_direct_game_item:<symbol>) of a currency bundle: its currency is given.
		static Reply BuyWithEntitlement(Request request)
		{
			var symbol = request.Get("symbol");
			if (!TakeEntitlement(request.Player, GiftPrefix + symbol))
			{
				return Reply.Error(400, "symbol", "There is no gift of '" + symbol + "' to claim.");
			}
			var holdings = new Holdings(request);
			foreach (var bundle in BundlesOf(request.Server))
			{
				if (JsonData.Str(bundle, "symbol") == symbol)
				{
					GiveBundle(holdings, bundle);
				}
			}
			var actions = new Actions().Update("player", JsonData.Object("id", JsonData.Long(request.Player.Player, "id"), "entitlements", JsonData.Obj(request.Player.Player, "entitlements")));
			return holdings.AddTo(actions).Reply();
		}

		// The currencies a currency bundle obtains.
		static void GiveBundle(Holdings holdings, JsonObject bundle)
		{
			foreach (var obtain in JsonData.Arr(bundle, "obtain") ?? new JsonArray())
			{
				holdings.GiveCurrency(JsonData.Str(obtain as JsonObject, "currency"), JsonData.Int(obtain as JsonObject, "amount"));
			}
		}

		public static List<JsonObject> BundlesOf(GameServer server)
		{
			var result = new List<JsonObject>();
			var commerce = JsonData.Obj(JsonData.Obj(server.World.First("config"), "platform"), "commerce");
			foreach (var bundle in JsonData.Arr(commerce, "currency_bundles") ?? new JsonArray())
			{
				result.Add((JsonObject)bundle);
			}
			return result;
		}

		// source, target (nonpremium|premium_earnable|premium_purchasable|honor...), count: the player's exchange of that
		// target (Account.currency_exchanges: amount + bonus for schedule[exchanges_today] of the input each time).
		static Reply Exchange(Request request)
		{
			var source = Holdings.CurrencyKey(request.Get("source"));
			var target = request.Get("target");
			int count = request.Int("count");
			var account = request.Player.Player;
			JsonObject exchange = null;
			foreach (var node in JsonData.Arr(account, "currency_exchanges") ?? new JsonArray())
			{
				var candidate = node as JsonObject;
				var output = CurrencyName(JsonData.Str(candidate, "output"));
				if ((Holdings.CurrencyKey(output) ?? output) == (Holdings.CurrencyKey(target) ?? target)
					&& Holdings.CurrencyKey(CurrencyName(JsonData.Str(candidate, "input"))) == source)
				{
					exchange = candidate;
				}
			}
			if (exchange == null || count <= 0)
			{
				return Reply.Error(400, "target", "There is no exchange from " + request.Get("source") + " to " + target + ".");
			}
			int done = JsonData.Int(exchange, "exchanges_today");
			int limit = exchange.ContainsKey("limit") ? JsonData.Int(exchange, "limit") : -1;
			if (limit >= 0 && done + count > limit)
			{
				return Reply.Error(400, "count", "No more exchanges today.");
			}
			var schedule = JsonData.Arr(exchange, "schedule") ?? new JsonArray();
			int input = 0;
			for (int i = 0; i < count && schedule.Count > 0; i++)
			{
				input += (int)schedule[Math.Min(done + i, schedule.Count - 1)].GetValue<double>();
			}
			var holdings = new Holdings(request);
			if (!holdings.Pay(source, input))
			{
				return Reply.NotEnoughCurrency();
			}
			holdings.GiveCurrency(target, (JsonData.Int(exchange, "amount") + JsonData.Int(exchange, "bonus")) * count);
			exchange["exchanges_today"] = done + count;
			var actions = holdings.AddTo(new Actions());
			actions.Update("player", JsonData.Object("id", JsonData.Long(account, "id"), "currency_exchanges", JsonData.Arr(account, "currency_exchanges")));
			return actions.Reply();
		}

		// The Currency enum's name or number as the exchange records write it, as Holdings knows currencies.
		static string CurrencyName(string currency)
		{
			switch (currency)
			{
				case "Nonpremium":
					return "nonpremium";
				case "PremiumEarnable":
					return "premium_earnable";
				case "PremiumPurchasable":
					return "premium_purchasable";
				case "Honor":
					return "honor";
				default:
					return currency;
			}
		}

		// key: the monthly card (an entitlement the player holds, whose params name the daily currency and amount).
		static Reply ClaimMonthlyCardReward(Request request)
		{
			var key = request.Get("key");
			var entitlements = JsonData.Obj(request.Player.Player, "entitlements");
			foreach (var node in JsonData.Arr(entitlements, "granted") ?? new JsonArray())
			{
				var card = node as JsonObject;
				if (JsonData.Str(card, "symbol") != key)
				{
					continue;
				}
				var parameters = JsonData.Obj(card, "params");
				if (JsonData.Str(parameters, "claimed_today") == "true")
				{
					return Reply.Error(400, "key", "Today's reward is already claimed.");
				}
				parameters = parameters ?? new JsonObject();
				parameters["claimed_today"] = "true";
				card["params"] = parameters;
				var holdings = new Holdings(request);
				int amount;
				int.TryParse(JsonData.Str(parameters, "amount"), out amount);
				holdings.GiveCurrency(JsonData.Str(parameters, "currency") ?? "premium_purchasable", amount);
				var actions = holdings.AddTo(new Actions());
				actions.Update("player", JsonData.Object("id", JsonData.Long(request.Player.Player, "id"), "entitlements", entitlements));
				return actions.Reply();
			}
			return Reply.Error(404, "key", "There is no monthly card '" + key + "'.");
		}

		// The player's wheel (a "dabo" object): the world's drops, none claimed, until it resets; force_refresh restocks it.
		static JsonObject Dabo(Request request, bool restock)
		{
			var wheel = request.Server.World.First("dabo_wheel");
			if (wheel == null)
			{
				return null;
			}
			var dabo = request.Player.Store.First("dabo");
			if (dabo == null || restock || JsonData.SecondsLeft(dabo, "seconds_to_reset", request.Clock) <= 0)
			{
				dabo = JsonData.Object("id", JsonData.Long(wheel, "id"), "drops", JsonData.Arr(wheel, "drops"),
					"next_spin_cost", JsonData.Obj(wheel, "spin_cost"), "spins", 0);
				dabo["seconds_to_reset"] = JsonData.Timer(request.Clock, JsonData.Double(wheel, "reset_hours") * 3600);
				request.Player.Store.Put("dabo", dabo);
			}
			return dabo;
		}

		static Reply DaboView(Request request)
		{
			var dabo = Dabo(request, request.Bool("force_refresh"));
			if (dabo == null)
			{
				return Reply.System(404, "There is no Dabo wheel.");
			}
			return UpdateDabo(new Actions(), request.Player, dabo).Reply();
		}

		static Actions UpdateDabo(Actions actions, PlayerState player, JsonObject dabo)
		{
			var shown = (JsonObject)dabo.DeepClone();
			shown.Remove("spins");
			return actions.Update("character", JsonData.Object("id", JsonData.Long(player.Character, "id"), "dabo", shown));
		}

		// with_ad: a free spin (an ad was watched); else the spin cost is taken. The prize is the next unclaimed drop
		// in the order of the wheel; once every drop is claimed there is no next spin until the wheel resets.
		static Reply DaboSpin(Request request)
		{
			var dabo = Dabo(request, false);
			if (dabo == null)
			{
				return Reply.System(404, "There is no Dabo wheel.");
			}
			JsonObject prize = null;
			foreach (var node in JsonData.Arr(dabo, "drops"))
			{
				if (!JsonData.Bool(node as JsonObject, "claimed"))
				{
					prize = (JsonObject)node;
					break;
				}
			}
			var cost = JsonData.Obj(dabo, "next_spin_cost");
			if (prize == null || cost == null)
			{
				return Reply.Error(400, "dabo", "There is no spin left until the wheel resets.");
			}
			var holdings = new Holdings(request);
			var refusal = request.Bool("with_ad") ? VideoAdViews.Refusal(request, "stt_rewarded_dabo") : null;
			if (refusal != null)
			{
				return refusal;
			}
			if (!request.Bool("with_ad") && !holdings.Pay(cost))
			{
				return Reply.NotEnoughCurrency();
			}
			prize["claimed"] = true;
			holdings.Give(JsonData.Obj(prize, "reward"));
			bool anyLeft = false;
			foreach (var node in JsonData.Arr(dabo, "drops"))
			{
				anyLeft |= !JsonData.Bool(node as JsonObject, "claimed");
			}
			if (!anyLeft)
			{
				dabo["next_spin_cost"] = null;
			}
			var actions = UpdateDabo(holdings.AddTo(new Actions()), request.Player, dabo);
			return holdings.AddLoot(actions).Reply();
		}

		// id: one of the Character's open_packs; choice: the index of the crew chosen from its choices.
		static Reply PackChoose(Request request)
		{
			long id = request.Long("id");
			var character = request.Player.Character;
			var packs = JsonData.Arr(character, "open_packs") ?? new JsonArray();
			JsonObject pack = null;
			foreach (var node in packs)
			{
				if (JsonData.Long(node as JsonObject, "id") == id)
				{
					pack = (JsonObject)node;
				}
			}
			if (pack == null)
			{
				return Reply.Error(404, "id", "There is no open pack " + id + ".");
			}
			var choices = JsonData.Arr(pack, "choices") ?? new JsonArray();
			int choice = request.Int("choice", -1);
			if (choice < 0 || choice >= choices.Count)
			{
				return Reply.Error(400, "choice", "Choose one of the pack's " + choices.Count + " crew.");
			}
			packs.Remove(pack);
			var holdings = new Holdings(request);
			holdings.Give((JsonObject)choices[choice]);
			var actions = new Actions().DeletePart("character", JsonData.Object("id", JsonData.Long(character, "id"), "open_packs", new JsonArray(JsonData.Object("id", id))));
			return holdings.AddLoot(holdings.AddTo(actions)).Reply();
		}

		// Platform payments: {"txid"} for a listing; its end answers {"success"}.
		static Reply BeginTransaction(Request request)
		{
			if (request.Identity == null)
			{
				return Reply.Unauthorized();
			}
			if (string.IsNullOrEmpty(request.Get("listing")))
			{
				return Reply.Error(400, "listing", "A listing is needed.");
			}
			var transaction = JsonData.Object("listing", request.Get("listing"), "dbid", request.Identity.dbid, "state", "begun");
			request.Server.World.Put("payment_transaction", transaction);
			return Reply.Json(JsonData.Object("txid", JsonData.Long(transaction, "id")));
		}

		static JsonObject Transaction(Request request)
		{
			long txid;
			if (request.Identity == null || !long.TryParse(request.Get("txid"), out txid))
			{
				return null;
			}
			var transaction = request.Server.World.Get("payment_transaction", txid);
			return transaction != null && JsonData.Long(transaction, "dbid") == request.Identity.dbid ? transaction : null;
		}

		// fail or cancel: the transaction ends unpaid.
		static Reply EndTransaction(Request request)
		{
			var transaction = Transaction(request);
			if (transaction == null)
			{
				return Reply.Json(404, JsonData.Object("success", false));
			}
			transaction["state"] = request.Path.EndsWith("cancel", StringComparison.Ordinal) ? "cancelled" : "failed";
			return Reply.Json(JsonData.Object("success", true));
		}

		// The receipt is never paid here unless a test has called Purchases.PayNext; a paid one gives the bundle's currency.
		// A transaction whose delivery failed (the client reports it failed and keeps the receipt) is delivered later.
		static Reply FulfillTransaction(Request request)
		{
			var transaction = Transaction(request);
			var state = transaction == null ? null : JsonData.Str(transaction, "state");
			if ((state != "begun" && state != "failed") || !request.Server.Purchases.TakePaid())
			{
				return Reply.Json(JsonData.Object("success", false));
			}
			transaction["state"] = "fulfilled";
			var player = request.Server.FindPlayer(request.Identity.dbid);
			if (player != null)
			{
				var holdings = new Holdings(player, request.Server);
				foreach (var bundle in BundlesOf(request.Server))
				{
					if (JsonData.Str(bundle, "symbol") == request.Get("sku") || JsonData.Str(bundle, "symbol") == JsonData.Str(transaction, "listing"))
					{
						GiveBundle(holdings, bundle);
						break;
					}
				}
				Deliver(request, player, holdings, JsonData.Str(transaction, "listing"));
			}
			return Reply.Json(JsonData.Object("success", true));
		}

		// What a paid listing brings besides its bundle: the adaptive offer's items (one purchase fewer left), a platform
		// listing's entitlements (claimed).
		static void Deliver(Request request, PlayerState player, Holdings holdings, string listing)
		{
			var adaptive = JsonData.Obj(player.Player, "adaptive_offer");
			if (adaptive != null && JsonData.Str(adaptive, "symbol") == listing)
			{
				holdings.GiveAll(JsonData.Arr(adaptive, "items"));
				adaptive["purchases_remaining"] = Math.Max(0, JsonData.Int(adaptive, "purchases_remaining") - 1);
			}
			foreach (var store in request.Server.World.All("commerce_store"))
			{
				foreach (var node in JsonData.Arr(store, "listings") ?? new JsonArray())
				{
					if (JsonData.Str(node as JsonObject, "symbol") != listing)
					{
						continue;
					}
					var entitlements = JsonData.Obj(player.Player, "entitlements");
					foreach (var obtain in JsonData.Arr(JsonData.Obj((JsonObject)node, "offer"), "obtain") ?? new JsonArray())
					{
						JsonData.Arr(entitlements, "claimed").Add(JsonData.Object("symbol", JsonData.Str((JsonObject)obtain, "ent"),
							"specialization", JsonData.Str((JsonObject)obtain, "spec"), "state", "claimed"));
					}
				}
			}
		}

		// Steam: an order is started but never confirmed as paid (unless a test paid it).
		static Reply SteamStart(Request request)
		{
			if (request.Identity == null)
			{
				return Reply.Unauthorized();
			}
			var order = JsonData.Object("item", request.Get("item"), "dbid", request.Identity.dbid);
			request.Server.World.Put("steam_order", order);
			return Reply.Json(JsonData.Object("order_id", JsonData.Long(order, "id")));
		}

		static Reply SteamConfirm(Request request)
		{
			long id;
			long.TryParse(request.Get("order"), out id);
			var order = request.Server.World.Get("steam_order", id);
			bool paid = order != null && request.Identity != null && JsonData.Long(order, "dbid") == request.Identity.dbid && request.Server.Purchases.TakePaid();
			return Reply.Json(JsonData.Object("success", paid));
		}

		// {"stores": [...]}: the world's commerce_store records (their listings without the server-only rewards).
		static Reply Offers(Request request)
		{
			if (request.Identity == null)
			{
				return Reply.Unauthorized();
			}
			var stores = new JsonArray();
			foreach (var store in request.Server.World.All("commerce_store"))
			{
				var shown = (JsonObject)store.DeepClone();
				shown.Remove("id");
				foreach (var listing in JsonData.Arr(shown, "listings") ?? new JsonArray())
				{
					((JsonObject)listing).Remove("rewards");
				}
				stores.Add(shown);
			}
			return Reply.Json(JsonData.Object("stores", stores));
		}
	}
}
