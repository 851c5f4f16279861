using Stubs.Player;
using Stubs.Server;
using TelveVia;
using Xunit;

namespace Game.Tests
{
	// Ships, schematics and battle stations (area 11), as a user does them through the Player against the server
	// stand-in.
	public class ShipJobTests : JobTest
	{
		static Host AtShipSelect()
		{
			var host = Started();
			// Opens the ship select panel from the HUD menu.
			Assert.Null(host.Click("HUD/btnMenu"));
			Assert.Null(host.Click("MenuPanel/buildChangeShipButton"));
			return host;
		}

		// The battle start panel, as a user reaches it: a crew member's empty slot, "Get" (the item's sources, with no
		// template row among them), the ship battle quest that gives the item, Engage.
		internal static Host AtBattleStart(ServerDataCopy data = null)
		{
			var host = CrewJobTests.AtCrew("Picard", data);
			// Slot 3 of the crew member's equipment is the empty one.
			Assert.Null(host.Click("detailCrewCard/eqpSlots3/button"));
			Assert.Null(host.Click("equipItemPanel/actionBtn"));
			Assert.Null(host.Find("itemGetPanel/getListPrefab"));
			Assert.Null(host.Click("getListPrefab(Clone)[Boarding Party]/actionBtn"));
			Assert.Null(host.Click("questDetailContainer/goButton"));
			Assert.Null(host.Click("QuestPopup/actionBtn"));
			Assert.Contains("ShipBattleStartPanel [panel Fullscreen]", host.Screen());
			return host;
		}

		[Fact]
		public void AShipIsBuiltFromItsSchematicsAndBecomesTheCurrentShip()
		{
			using (var host = AtShipSelect())
			{
				string list = host.Screen();
				// Holding all 5 of 5 schematics makes the button read "Build ship".
				Assert.Contains("countTxt \"5/5\"", list);
				Assert.Contains("actionBtnText \"Build ship\"", list);

				Assert.Null(host.Click("prefab(Clone)[U.S.S. Defiant]/actionBtn"));
				// The build takes time, and the switch confirmation appears only after this wait.
				host.Wait(3);
				Assert.Contains("titleTxt \"Ship switch confirmation\"", host.Screen());
				Assert.Null(host.Click("ConfirmationPopupPanel/confirmBtn"));

				var game = Game(host);
				var defiant = game.Store.Find("ship", s => JsonData.Str(s, "symbol") == "defiant_ship");
				Assert.Equal(1, JsonData.Int(defiant, "level"));
				// Building used up the schematics item (703).
				Assert.Null(game.Store.Get("item", 703));
				Assert.Equal(JsonData.Long(defiant, "id"), JsonData.Long(game.Character, "current_ship_id"));
				Assert.Equal("U.S.S. Defiant", Account.Instance.character.CurrentShip.name);
				// the schematics' list (one for the whole game) lets go of the panel as it closes
				Assert.Null(host.Click("ShipSelectPanel/closeBtn"));
			}
		}

		[Fact]
		public void ACrewMemberTakesABattleStationOfTheCurrentShip()
		{
			using (var host = AtBattleStart())
			{
				// The current ship starts with none of its 3 stations taken.
				Assert.Contains("battleStationsCount \"0/3\"", host.Screen());
				Assert.Null(host.Click("battleStations/actionSlots0/button"));
				Assert.Null(host.Click("crewPanel/scrollRect/m_Content/prefab(Clone)[Sulu]/button"));
				Assert.Null(host.Click("battleStations/crewPanel/closeBtn"));

				Assert.Contains("battleStationsCount \"1/3\"", host.Screen());
				var sulu = Game(host).Store.Get("crew", 701);
				// Taking station slot 0 writes index 0 on the crew member, matching actionSlots0.
				Assert.Equal(1, JsonData.Int(sulu, "passive_status"));
				Assert.Equal(0, JsonData.Int(sulu, "passive_index"));
				Assert.Equal(1, JsonData.Long(sulu, "passive_id"));
			}
		}

		[Fact]
		public void TheShipInSpaceChangesToTheShipSwitchedTo()
		{
			using (var host = AtShipSelect())
			{
				Assert.Equal("U.S.S. Enterprise-D", SpaceShip.instance.model.name);

				// Switching to a ship already built takes one click, with no wait and no
				// confirmation.
				Assert.Null(host.Click("prefab(Clone)[U.S.S. Enterprise]/actionBtn"));

				Assert.Equal(2, JsonData.Long(Game(host).Character, "current_ship_id"));
				// The ship in space follows current_ship_id (2) at once.
				Assert.Equal("U.S.S. Enterprise", SpaceShip.instance.model.name);
			}
		}
	}
}
