using Stubs.Player;
using Xunit;

namespace Game.Tests
{
	// The UI framework and its shared widgets (area 4) as a user meets them through the Player: panels opened and
	// closed by their buttons, a generic confirmation popup, an item's info from its display.
	public class UiJobTests : JobTest
	{
		[Fact]
		public void TheStoreButtonLoadsTheStorePanelAndItsCloseButtonReturnsToTheHud()
		{
			using (var host = Started())
			{
				// Click returns null when it went through; any other value fails the assertion and
				// is shown.
				Assert.Null(host.Click("HUD/btnShop"));
				// Screen lists each open panel with its layer in brackets.
				Assert.Contains("StoreFront [panel Store]", host.Screen());

				Assert.Null(host.Click("StoreFront/storeCloseButton"));

				string screen = host.Screen();
				Assert.DoesNotContain("StoreFront", screen);
				Assert.Contains("HUD [panel Hud]", screen);
			}
		}

		[Fact]
		public void AConfirmationPopupShowsItsTextsAndItsCancelButtonClosesIt()
		{
			using (var host = Started())
			{
				Assert.Null(host.Click("topHudBar/meritsBtn"));
				string popup = host.Screen();
				Assert.Contains("ConfirmationPopupPanel [panel Confirmations]", popup);
				Assert.Contains("confirmTxt \"Daily Missions\"", popup);

				Assert.Null(host.Click("ConfirmationPopupPanel/cancelBtn"));

				Assert.DoesNotContain("ConfirmationPopupPanel", host.Screen());
			}
		}

		[Fact]
		public void TappingAnItemOnSaleShowsItsInfoUntilClosed()
		{
			using (var host = Started())
			{
				Assert.Null(host.Click("HUD/btnShop"));
				// A name ending in "(Clone)" is an instantiated copy of a prefab, one per item on
				// sale.
				Assert.Null(host.Click("item_primary(Clone)/rewardItem/btn"));
				string info = host.Screen();
				Assert.Contains("ItemInfoPopup [panel ItemInfoPopup]", info);
				Assert.Contains("nameTxt \"Basic Training\"", info);
				Assert.Contains("descriptionTxt \"Gives crew experience.\"", info);

				Assert.Null(host.Click("ItemInfoPopup/btnClose"));

				Assert.DoesNotContain("ItemInfoPopup", host.Screen());
			}
		}
	}
}
