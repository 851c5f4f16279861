/*
 * Exercises item jobs from the crew details and from the menu: equipping into a slot, listing
 * where an item comes from, crafting from a recipe, replicating from fuel, and the inventory with
 * its info popup. Tests begin at a crew member through CrewJobTests.AtCrew, or on the HUD. They
 * click named UI paths, then check the screen text and the stored items on the server, which Count
 * totals per archetype.
 */
using Stubs.Player;
using Stubs.Server;
using Xunit;

namespace Game.Tests
{
	// Items, equipment, crafting and the replicator (area 8), as a user does them through the Player against the server
	// stand-in.
	public class ItemJobTests : JobTest
	{
		/// <summary>
		/// Sums quantity over every stored item of the archetype, since one archetype may be held
		/// in several records. With no match the result is 0.
		/// </summary>
		static long Count(Host host, long archetype)
		{
			long count = 0;
			foreach (var item in Game(host).Store.FindAll("item", i => JsonData.Long(i, "archetype_id") == archetype))
			{
				count += JsonData.Long(item, "quantity");
			}
			return count;
		}

		[Fact]
		public void AnItemOfTheSlotsKindIsEquippedFromTheCrewDetails()
		{
			using (var host = CrewJobTests.AtCrew("Picard"))
			{
				Assert.Null(host.Click("detailCrewCard/eqpSlots1/button"));
				Assert.Contains("equipTxt \"Equip item\"", host.Screen());

				Assert.Null(host.Click("equipItemPanel/equipBtn"));

				// Slot 1 of crew 1's equipment on the server now holds archetype 202, and the
				// client's own crew record agrees.
				Assert.Equal("[201,202,0,0]", Game(host).Store.Get("crew", 1)["equipment"].ToJsonString());
				Assert.Equal(1, Count(host, 202));
				Assert.Equal(202, Account.Instance.character.FindCrew(1).equipment[1]);
			}
		}

		[Fact]
		public void ASourceQuestItsMissionDoesNotListIsLeftOutAndTheOtherSourcesShow()
		{
			using (var data = new ServerDataCopy())
			{
				// Puts a quest source with mission 1 and place vulcan_shikahr at the head of
				// archetype 204's sources. The list must leave it out and still show the sources
				// after it.
				data.Change("armory.json", root => JsonData.Arr(ServerDataCopy.Record(root, "item_archetype", 204), "item_sources").Insert(0,
					JsonData.Parse("{ \"type\": 0, \"id\": 19, \"name\": \"Lost Patrol\", \"mission\": 1, \"place\": \"vulcan_shikahr\" }")));
				using (var host = CrewJobTests.AtCrew("Picard", data))
				{
					Assert.Null(host.Click("detailCrewCard/eqpSlots3/button"));
					Assert.Null(host.Click("equipItemPanel/actionBtn"));
					string sources = host.Screen();
					Assert.Contains("Boarding Party", sources);
					Assert.DoesNotContain("Lost Patrol", sources);
				}
			}
		}

		[Fact]
		public void AMissingItemIsBuiltFromItsRecipeAndOfferedToEquip()
		{
			using (var host = CrewJobTests.AtCrew("Worf"))
			{
				Assert.Null(host.Click("detailCrewCard/eqpSlots0/button"));
				Assert.Null(host.Click("equipItemPanel/actionBtn"));
				string recipe = host.Screen();
				// The recipe costs 100 credits, so the starting 25000 falls to 24900 once the item
				// is built.
				Assert.Contains("costTxt \"100 Credits\"", recipe);
				// the rows it clones are no rows of their own, nor is a training item's progress ring
				Assert.DoesNotContain("getListPrefab/", recipe);
				Assert.DoesNotContain("progressControl", recipe);

				Assert.Null(host.Click("craftBtn/button"));
				host.Wait(3);

				string screen = host.Screen();
				Assert.Contains("titleTxt \"Item built\"", screen);
				Assert.Contains("creditsTxt \"24900\"", screen);
				// One item of archetype 203 is built. The components used leave none of 302 and 13
				// of 301.
				Assert.Equal(1, Count(host, 203));
				Assert.Equal(0, Count(host, 302));
				Assert.Equal(13, Count(host, 301));

				// equipped, a second PADD lacks its circuit board: the popup's big buttons show none of the built one's
				// texts, nor the equip panel its hidden button's
				Assert.Null(host.Click("ConfirmationPopupPanel/confirmBtn"));
				Assert.Null(host.Click("equipItemPanel/equipBtn"));
				Assert.Null(host.Click("prefab(Clone)[Picard]/button"));
				Assert.Null(host.Click("detailCrewCard/eqpSlots2/button"));
				Assert.Null(host.Click("equipItemPanel/actionBtn"));
				Assert.Null(host.Click("craftBtn/button"));
				string missing = host.Screen();
				// The second craft lacks a component, so the popup reports it instead of building.
				Assert.Contains("titleTxt \"Missing components\"", missing);
				Assert.DoesNotContain("Not now", missing);
				Assert.DoesNotContain("Understood", missing);
				Assert.DoesNotContain("fuelItemPrefab", missing);
			}
		}

		[Fact]
		public void TheReplicatorTurnsAFullTankOfFuelIntoTheItem()
		{
			using (var host = CrewJobTests.AtCrew("Worf"))
			{
				Assert.Null(host.Click("detailCrewCard/eqpSlots0/button"));
				Assert.Null(host.Click("equipItemPanel/replicateButton"));
				Assert.Null(host.Click("prefab(Clone)[Isolinear Chip]/btn"));
				// Four clicks on the add button fill the tank, and the progress text then reads
				// 100.00%.
				for (int i = 0; i < 4; i++)
				{
					Assert.Null(host.Click("AddMultiplePopupPanel/addButton"));
				}
				Assert.Null(host.Click("AddMultiplePopupPanel/confirmButton"));
				Assert.Contains("ReplicatorProgressBarText \"100.00%\"", host.Screen());

				Assert.Null(host.Click("FuelTankPanel/ReplicateButton"));
				Assert.Null(host.Click("ConfirmationPopupPanel/confirmBtn"));
				host.Wait(4);

				Assert.Equal(1, Count(host, 203));
				// Replicating uses up fuel, leaving 9 of archetype 301, and the day's replicator
				// use count rises to 1.
				Assert.Equal(9, Count(host, 301));
				Assert.Equal(1, JsonData.Int(Game(host).Player, "replicator_uses_today"));
				// Credits read 24900, the same as after crafting.
				Assert.Contains("creditsTxt \"24900\"", host.Screen());
			}
		}

		[Fact]
		public void TheInventoryListsTheItemsAndShowsOneInTheInfoPopup()
		{
			using (var host = Started())
			{
				Assert.Null(host.Click("HUD/btnMenu"));
				Assert.Null(host.Click("MenuPanel/inventoryButton"));
				string list = host.Screen();
				Assert.Contains("currentTotalAmount \"10\"", list);
				// The newline-and-indent check ties the name, the component name and the amount 14
				// to one row, so the 14 belongs to that item.
				Assert.Contains("rewardName \"Isolinear Chip\"\n      componentName \"Isolinear Chip\"\n      amountObj/txtAmount \"14\"", list);
				Assert.DoesNotContain("txtAmountBonus", list);
				Assert.Contains("rewardName \"Defiant Class Schematic\"", list);

				Assert.Null(host.Click("prefab(Clone)[Isolinear Chip]/btn"));
				// Selecting the row and then the selected item's button opens the info popup.
				Assert.Null(host.Click("ItemsInventoryPanel/selectedItem/btn"));

				Assert.Contains("nameTxt \"Isolinear Chip\"", host.Screen());

				// the popup shows the view of what it shows now, not the one before
				Assert.Null(host.Click("ItemInfoPopup/btnClose"));
				Assert.Null(host.Click("ItemsInventoryPanel/closeButton"));
				// The stim pack button reuses a popup, and none of the item popup's text may carry
				// over.
				Assert.Null(host.Click("stimpackBtn"));
				string stimPack = host.Screen();
				Assert.Contains("messageTxt \"Stim pack\"", stimPack);
				Assert.DoesNotContain("Isolinear Chip", stimPack);
			}
		}
	}
}
