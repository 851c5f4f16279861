/*
 * Wraps the login and player requests to the game server as static methods built on NetMsg, each
 * passing the caller's success and error callbacks through. Numeric ids and levels are sent as
 * strings, and SignIn stores the access token from its answer before the caller's success callback
 * runs.
 */
using System.Collections.Generic;
using TalreRia;

public static class LoginMessages
{
	public static void Player(NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Get("player", success, error);
	}

	// signs in on the game server itself (no platform account): the answer carries the access token to keep
	public static void SignIn(string email, string password, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		// Sent without authentication, since this request is what obtains the token.
		NetMsg.Post("login/sign_in")
			.UseAuth(false)
			.Param("email", email)
			.Param("password", password)
			.OnSuccess(response =>
			{
				// Takes the token from the response as a string; a missing or empty token saves
				// nothing, but success is still called.
				var token = response.GetObjectByKey("access_token") as string;
				if (!string.IsNullOrEmpty(token))
				{
					var accessToken = new AccessToken();
					// Wraps the token in a one-key dictionary so AccessToken fills itself through
					// its own serializer before being saved as the instance.
					JsonSerializable.Deserialize(accessToken, new Dictionary<string, object> { { "access_token", token } });
					AccessToken.SaveInstance(accessToken);
				}
				// A null success callback is allowed here, unlike the other methods, which pass it
				// straight to NetMsg.
				if (success != null)
				{
					success(response);
				}
			})
			.OnError(error)
			.Send();
	}

	public static void CheckPlayerExists(long dbid, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Get("login/player_exists", success, error,
			"dbid", dbid.ToString());
	}

	public static void MergeAccount(string dbidToken, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post("login/merge_account", success, error,
			"dbid_token", dbidToken);
	}

	public static void PlayerInspect(long playerId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Get("player/inspect", success, error,
			"player_id", playerId.ToString());
	}

	/// <summary>
	/// Posts the completed level number to the character endpoint.
	/// </summary>
	public static void CompleteTNGTheGameLevel(int level, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post("character/complete_tng_the_game_level", success, error,
			"level", level.ToString());
	}
}
