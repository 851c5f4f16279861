// Stand-in for the game server: what the main HUD asks for on its way in (store layouts for its offers, the adaptive
// offer, ship schematics, the fleet-invite count).
using System.Text.Json.Nodes;

namespace Stubs.Server.Handlers
{
	public sealed class HudArea : IArea
	{
		public void Register(GameServer server)
		{
			server.Router.Game("GET", "commerce/store_layout", StoreLayout);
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
			var grids = (JsonArray)(JsonData.Arr(layout, "grids") ?? new JsonArray()).DeepClone();
			foreach (var grid in grids)
			{
				foreach (var key in new[] { "primary_content", "secondary_content" })
				{
					Obtained(request, JsonData.Obj((JsonObject)grid, key));
					StoreArea.PurchasesLeft(request.Player, JsonData.Obj((JsonObject)grid, key));
				}
			}
			var actions = new Actions().Ephemeral("symbol", symbol).Ephemeral("grids", grids);
			// a store that restocks: what restocking now costs, and when it restocks by itself
			if (layout.ContainsKey("refresh_cost"))
			{
				actions.Ephemeral("refresh_cost", layout["refresh_cost"]).Ephemeral("refresh_in", layout["refresh_in"]);
			}
			return actions.Reply();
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
