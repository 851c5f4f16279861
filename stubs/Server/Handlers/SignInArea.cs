// Stand-in for the platform server and the game server: sign-in. oauth/token gives tokens to the accounts of
// data/accounts.json (a wrong password is refused) and to new guests; api/user tells who holds a token;
// login/* signs in on the game server itself and moves a guest's game to an account.
using System.Text.Json.Nodes;

namespace Stubs.Server.Handlers
{
	public sealed class SignInArea : IArea
	{
		public void Register(GameServer server)
		{
			server.Router.Platform("POST", "oauth/token", Token);
			server.Router.Platform("GET", "api/user", User);
			server.Router.Platform("POST", "api/user/update", UpdateUser);
			server.Router.GameOpen("POST", "login/sign_in", SignIn);
			server.Router.Game("GET", "login/player_exists", PlayerExists);
			server.Router.Game("POST", "login/merge_account", MergeAccount);
		}

		static Reply TokenError(int status, string error, string description)
		{
			return Reply.Json(status, JsonData.Object("error", error, "error_description", description));
		}

		static Reply Token(Request request)
		{
			if (string.IsNullOrEmpty(request.Get("client_id")))
			{
				return TokenError(401, "invalid_client", "error.client.missing");
			}
			var platform = request.Server.Platform;
			Identity identity;
			switch (request.Get("grant_type"))
			{
				case "password":
					identity = platform.FindByLogin(request.Get("username"));
					if (identity == null || identity.password != request.Get("password"))
					{
						return TokenError(400, "invalid_grant", "Invalid username and password combination");
					}
					break;
				case "client_credentials":
					identity = platform.NewGuest();
					break;
				case "thirdparty":
					identity = platform.FindByThirdParty(request.Get("thirdparty.name"), request.Get("thirdparty.uid"));
					if (identity == null)
					{
						return TokenError(400, "invalid_client", "error.client.notfound");
					}
					break;
				default:
					return TokenError(400, "unsupported_grant_type", "The grant type is not supported.");
			}
			return Reply.Json(JsonData.Object("access_token", platform.IssueToken(identity), "token_type", "bearer", "expires_in", 31536000, "scope", "game"));
		}

		static Reply User(Request request)
		{
			if (request.Identity == null)
			{
				return Reply.Unauthorized();
			}
			return Reply.Json(request.Identity.ToJson());
		}

		// A guest becomes an account (email and password), or an identity gets a third party (thirdparty.name/uid).
		static Reply UpdateUser(Request request)
		{
			var identity = request.Identity;
			if (identity == null)
			{
				return Reply.Unauthorized();
			}
			var thirdParty = request.Get("thirdparty.name");
			if (!string.IsNullOrEmpty(thirdParty))
			{
				var holder = request.Server.Platform.FindByThirdParty(thirdParty, request.Get("thirdparty.uid"));
				if (holder != null && holder != identity)
				{
					return FieldError("thirdparty.uid", "That account is already linked to another player.");
				}
				identity.thirdParty[thirdParty] = request.Get("thirdparty.uid");
				return Reply.Json(identity.ToJson());
			}
			var email = request.Get("email");
			var password = request.Get("password.password1") ?? request.Get("password");
			if (string.IsNullOrEmpty(email) || !email.Contains("@"))
			{
				return FieldError("email", "Enter a valid email address.");
			}
			var other = request.Server.Platform.FindByLogin(email);
			if (other != null && other != identity)
			{
				return FieldError("email", "An account with this email already exists.");
			}
			if (string.IsNullOrEmpty(password))
			{
				return FieldError("password.password1", "Enter a password.");
			}
			if (request.Has("password.password2") && request.Get("password.password2") != password)
			{
				return FieldError("password.password2", "The two passwords do not match.");
			}
			identity.email = email;
			identity.username = email;
			identity.password = password;
			identity.guest = false;
			return Reply.Json(identity.ToJson());
		}

		// The form's errors by field are the reply itself, which the game reads where it looks for the "id" (API.md).
		static Reply FieldError(string field, string message)
		{
			var messages = new JsonArray();
			messages.Add(message);
			return Reply.Json(JsonData.Object(field, messages));
		}

		// Signs in on the game server with an account's email and password: the token to keep, and the player.
		static Reply SignIn(Request request)
		{
			var identity = request.Server.Platform.FindByLogin(request.Get("email"));
			if (identity == null || identity.password != request.Get("password"))
			{
				return Reply.Error(401, "password", "Invalid email or password.");
			}
			var player = request.Server.PlayerFor(identity);
			var actions = PlayerArea.WholePlayer(request.Server, player);
			actions.Ephemeral("access_token", request.Server.Platform.IssueToken(identity));
			return actions.Reply();
		}

		static Reply PlayerExists(Request request)
		{
			bool exists = request.Server.FindPlayer(request.Long("dbid")) != null;
			return new Actions().Ephemeral("player_exists", exists).Reply();
		}

		// The signed-in guest's game goes to the account that dbid_token signs in (which has no game yet).
		static Reply MergeAccount(Request request)
		{
			var target = request.Server.Platform.Identify(request.Get("dbid_token"));
			if (target == null || target == request.Identity)
			{
				return new Actions().Ephemeral("success", false).Reply();
			}
			if (request.Server.FindPlayer(target.dbid) != null)
			{
				return new Actions().Ephemeral("success", false).Reply();
			}
			request.Server.MovePlayer(request.Identity.dbid, target.dbid);
			return new Actions().Ephemeral("success", true).Reply();
		}
	}
}
