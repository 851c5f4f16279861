/*
 * Drives chat, friends, mail and player inspection by clicking and typing on the host's screen.
 * Each test then reads back the screen text, the client store or the server's world. Chatting and
 * friend requests need a named captain, so the helper finishes that popup before a test retries
 * its action. Each test starts from a fresh signed-in host and disposes it at the end.
 */
using System.Text.Json.Nodes;
using Stubs.Player;
using Stubs.Server;
using Xunit;

namespace Game.Tests
{
	// Chat, friends, mail and player inspection (area 20) as a user does them from the HUD's chat button and the menu
	// through the Player against the server stand-in.
	public class SocialJobTests : JobTest
	{
		// A guest must name their captain before they chat or ask for friends: the game's popup leads to the character panel.
		static void NameTheCaptain(Host host)
		{
			Assert.Contains("titleTxt \"Must change your name\"", host.Screen());
			Assert.Null(host.Click("confirmBtn"));
			Assert.Null(host.Type("characterNameInput", "Captain Vasquez"));
			Assert.Null(host.Click("nameSubmitBtn"));
			Assert.Null(host.Click("CharacterPanel/closePanelButton"));
		}

		[Fact]
		public void TheGalaxyChatShowsWhoSaidWhatAndASentMessageJoinsIt()
		{
			using (var host = Started())
			{
				Assert.Null(host.Click("btnChat"));
				string chat = host.Screen();
				Assert.Contains("nameTxt \"Captain Sato\"", chat);
				Assert.Contains("messageTxt \"Send your best science crew on that one.\"", chat);

				// This first message is not sent: as a guest, typing it raises the naming popup,
				// so it is typed again once the captain is named.
				Assert.Null(host.Type("chatMessageInput", "Hello, galaxy"));
				NameTheCaptain(host);
				Assert.Null(host.Click("btnChat"));
				Assert.Null(host.Type("chatMessageInput", "Hello, galaxy"));
				// Two seconds let the message reach the server and come back into the list before
				// the screen is read.
				host.Wait(2);

				Assert.Contains("playerResponseItem(Clone)", host.Screen());
				// The server's world must hold a chat_message on channel game whose nested message
				// object carries the sent text.
				Assert.NotNull(host.Server.World.Find("chat_message", m => JsonData.Str(JsonData.Obj(m, "message"), "message") == "Hello, galaxy" && JsonData.Str(m, "channel") == "game"));
			}
		}

		[Fact]
		public void AcceptingAFriendRequestAddsTheFriend()
		{
			using (var host = Started())
			{
				Assert.Null(host.Click("btnMenu"));
				Assert.Null(host.Click("friendsButton"));
				Assert.Contains("friendName \"Commander Tovan\"", host.Screen());

				Assert.Null(host.Click("friendRequestPrefab(Clone)/acceptButton"));
				Assert.Contains("onlineFriendCount \"1/2\"", host.Screen());
			}
		}

		[Fact]
		public void RemovingAFriendTakesOnePressOnTheirRemoveButton()
		{
			using (var host = Started())
			{
				Assert.Null(host.Click("btnMenu"));
				Assert.Null(host.Click("friendsButton"));
				// The per-friend remove buttons are absent until the panel's own remove button
				// switches the list into removing, which is why removal takes the two clicks
				// below.
				Assert.DoesNotContain("removeFriendBtn", host.Screen());

				Assert.Null(host.Click("FriendPanel/removeButton"));
				Assert.Null(host.Click("friendItemPrefab(Clone)[Captain Sato]/removeBtnCanvas/removeFriendBtn"));

				string screen = host.Screen();
				Assert.Contains("onlineFriendCount \"0/0\"", screen);
				Assert.DoesNotContain("Captain Sato", screen);
			}
		}

		[Fact]
		public void InspectingAPlayerFromTheChatAsksThemToBeAFriend()
		{
			using (var host = Started())
			{
				Assert.Null(host.Click("btnChat"));
				Assert.Null(host.Click("incomingTextItem(Clone)[Admiral Kell]/inspectBtn"));
				string inspector = host.Screen();
				Assert.Contains("captainName \"Admiral Kell\"", inspector);
				Assert.Contains("lastSeenLabel \"Last seen 2h ago\"", inspector);
				Assert.Contains("friendBtn \"Add friend\"", inspector);
				// A player who is not yet a friend shows an add button and no promote button.
				Assert.DoesNotContain("promoteBtn", inspector);

				Assert.Null(host.Click("friendBtn"));

				Assert.Contains("friendBtn \"Pending\"", host.Screen());
				// The request marks that player's friend_status record in the client store as
				// invited.
				Assert.True(JsonData.Bool(Game(host).Store.Get("friend_status", 2003), "invited"));
			}
		}

		[Fact]
		public void TheMailListsItsMessagesAndAcceptingOneAnswersIt()
		{
			using (var host = Started())
			{
				Assert.Null(host.Click("btnMenu"));
				Assert.Null(host.Click("mailButton"));
				string mail = host.Screen();
				Assert.Contains("itemSender \"From Commander Tovan\"", mail);
				Assert.Contains("itemSubject \"Fleet invitation\"", mail);

				Assert.Null(host.Click("mailItemPrefab(Clone)[Friend request]/openMailButton"));
				Assert.Contains("detailsBodyTxt \"Commander Tovan would like to be your friend.\"", host.Screen());
				// Accepting the friend-request mail marks the mail answered and turns the sender
				// into a friend in the client store, and the mail leaves the list.
				Assert.Null(host.Click("confirmButton"));

				Assert.DoesNotContain("itemSubject \"Friend request\"", host.Screen());
				Assert.True(JsonData.Bool(Game(host).Store.Get("mail", 1), "answered"));
				Assert.True(JsonData.Bool(Game(host).Store.Get("friend_status", 2004), "friend"));
			}
		}
	}
}
