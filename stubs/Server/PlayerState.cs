// Stand-in for the game server: one player's game, its objects by type and id (player, character, crew, ship, item, ...).
using System.Text.Json.Nodes;

namespace Stubs.Server
{
	public sealed class PlayerState
	{
		public readonly Store Store;

		public PlayerState(Store store)
		{
			Store = store;
		}

		public long Dbid
		{
			get { return JsonData.Long(Player, "dbid"); }
		}

		// The Account: money, premium currencies, honor, lang, fleet, friends, mailbox, entitlements, environment...
		public JsonObject Player
		{
			get { return Store.First("player"); }
		}

		// The Character's own fields; its lists (crew, ships, items, ...) are objects of their own types.
		public JsonObject Character
		{
			get { return Store.First("character"); }
		}
	}
}
