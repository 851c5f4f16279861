// Stand-in for the game server: what the main HUD asks for on its way in (store layouts for its offers, the adaptive
// offer, ship schematics, the fleet-invite count) and a store's restock (the faction stores).
using System.Text.Json.Nodes;

namespace Stubs.Server.Handlers
{
	public sealed class HudArea : IArea
	{
		public void Register(GameServer server)
		{
			server.Router.Game("GET", "commerce/store_layout", StoreLayout);
			server.Router.Game("POST", "commerce/refresh_store_layout", RefreshStoreLayout);
			server.Router.Game("GET", "adaptive_offers/get_offer", AdaptiveOffer);
			server.Router.Game("GET", "ship_schematic/list", ShipSchematics);
			server.Router.Game("GET", "mailbox/fleet_invite_count", FleetInviteCount);
		}

		// eph symbol, grids (refresh_cost, refresh_in): the world's store_layout of that symbol.
		static Reply StoreLayout(Request request)
		{
			var symbol = request.Get("layout");
			var layout = StoreArea.Layout(request, symbol);
			if (layout == null)
			{
				return Reply.Message(404, "There is no store layout '" + symbol + "'.");
			}
			return LayoutActions(request, symbol, layout, new Actions()).Reply();
		}

		// A store that restocks, restocked: paid (its refresh_cost) while the player's timer runs, free once it has run
		// out; the purchases of its offers start over and the timer starts again. upd player money; eph as store_layout.
		static Reply RefreshStoreLayout(Request request)
		{
			var symbol = request.Get("layout");
			var layout = StoreArea.Layout(request, symbol);
			if (layout == null || !layout.ContainsKey("refresh_cost"))
			{
				return Reply.Message(404, "There is no store layout '" + symbol + "' that restocks.");
			}
			var restock = Restock(request, layout);
			var holdings = new Holdings(request);
			if (JsonData.SecondsLeft(restock, "refresh_in", request.Clock) > 0 && !holdings.Pay(JsonData.Obj(layout, "refresh_cost")))
			{
				return Reply.NotEnoughCurrency();
			}
			restock["refresh_in"] = JsonData.Timer(request.Clock, JsonData.Double(layout, "refresh_in"));
			foreach (var grid in JsonData.Arr(layout, "grids") ?? new JsonArray())
			{
				var offer = JsonData.Str(JsonData.Obj((JsonObject)grid, "primary_content"), "symbol");
				var bought = request.Player.Store.Find("offer_purchase", p => JsonData.Str(p, "symbol") == offer);
				if (bought != null)
				{
					request.Player.Store.Remove("offer_purchase", JsonData.Long(bought, "id"));
				}
			}
			return LayoutActions(request, symbol, layout, holdings.AddTo(new Actions())).Reply();
		}

		// The player's restock timer of a store layout (refresh_in: the seconds between restocks), from the first look.
		static JsonObject Restock(Request request, JsonObject layout)
		{
			var symbol = JsonData.Str(layout, "symbol");
			return request.Player.Store.Find("store_restock", r => JsonData.Str(r, "symbol") == symbol)
				?? request.Player.Store.Put("store_restock", JsonData.Object("symbol", symbol, "refresh_in", JsonData.Timer(request.Clock, JsonData.Double(layout, "refresh_in"))));
		}

		static Actions LayoutActions(Request request, string symbol, JsonObject layout, Actions actions)
		{
			var grids = (JsonArray)(JsonData.Arr(layout, "grids") ?? new JsonArray()).DeepClone();
			foreach (var grid in grids)
			{
				foreach (var key in new[] { "primary_content", "secondary_content" })
				{
					Obtained(request, JsonData.Obj((JsonObject)grid, key));
					StoreArea.PurchasesLeft(request.Player, JsonData.Obj((JsonObject)grid, key));
				}
			}
			actions.Ephemeral("symbol", symbol).Ephemeral("grids", grids);
			// a store that restocks: what restocking now costs, and when it restocks by itself
			if (layout.ContainsKey("refresh_cost"))
			{
				actions.Ephemeral("refresh_cost", layout["refresh_cost"]).Ephemeral("refresh_in", Restock(request, layout)["refresh_in"]);
			}
			return actions;
		}

		// A currency bundle's content names the dilithium its bundle (the config's currency_bundles) obtains: its title
		// ("{0} Dilithium") filled in and that amount, as its reward shows them.
		static void Obtained(Request request, JsonObject content)
		{
			if (JsonData.Str(content, "action_type") != "currency_bundle")
			{
				return;
			}
			var bundle = StoreArea.BundlesOf(request.Server).Find(b => JsonData.Str(b, "symbol") == JsonData.Str(content, "symbol"));
			foreach (var node in JsonData.Arr(bundle, "obtain") ?? new JsonArray())
			{
				if (JsonData.Str((JsonObject)node, "currency") == "premium_purchasable")
				{
					int amount = JsonData.Int((JsonObject)node, "amount");
					content["title"] = string.Format(JsonData.Str(content, "title") ?? "{0}", amount);
					content["amount"] = amount;
				}
			}
		}

		// upd player.adaptive_offer, as the player's data holds it (none: no purchases remaining).
		static Reply AdaptiveOffer(Request request)
		{
			var player = request.Player.Player;
			var offer = JsonData.Obj(player, "adaptive_offer") ?? JsonData.Object("purchases_remaining", 0);
			return new Actions().Update("player", JsonData.Object("id", JsonData.Long(player, "id"), "adaptive_offer", offer)).Reply();
		}

		static Reply ShipSchematics(Request request)
		{
			return new Actions().Ephemeral("schematics", JsonData.Array(request.Server.World.All("ship_schematic"))).Reply();
		}

		// upd player.fleet_invite: the fleet invitations in the player's mail ("mail" objects of reason SOCIAL.FLEET.INVITE).
		static Reply FleetInviteCount(Request request)
		{
			var player = request.Player.Player;
			int received = request.Player.Store.FindAll("mail", m => JsonData.Str(m, "reason") == "SOCIAL.FLEET.INVITE" && !JsonData.Bool(m, "answered")).Count;
			var counts = JsonData.Object("received", received);
			player["fleet_invite"] = counts;
			return new Actions().Update("player", JsonData.Object("id", JsonData.Long(player, "id"), "fleet_invite", counts)).Reply();
		}
	}
}
