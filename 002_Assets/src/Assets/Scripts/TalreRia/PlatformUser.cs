/*
 * Keeps the signed-in platform account as one shared static user. LoadCurrentUser fetches the
 * account info with the stored access token, builds a PlatformUser from the returned dictionary
 * and stores it before calling onSuccess; Reset clears it. IsCurrentUserLoggedIn reads that shared
 * user, so it stays false until a load succeeds, and a guest account whose email ends in the guest
 * domain never counts as logged in.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace TalreRia
{
	public class PlatformUser
	{
		// A guest account's platform user is named after its player, at this domain; it has not signed up.
		private const string GuestEmailDomain = "@guest.example";

		/// <summary>
		/// Shared by every caller; null until LoadCurrentUser succeeds, and null again after Reset.
		/// </summary>
		private static PlatformUser sCurrentUser;

		public long _id;
		public string _email;
		public string _username;

		public static PlatformUser CurrentUser
		{
			get { return sCurrentUser; }
		}

		public static bool IsCurrentUserLoggedIn
		{
			get
			{
				return sCurrentUser != null && !string.IsNullOrEmpty(sCurrentUser._email)
					&& !sCurrentUser._email.EndsWith(GuestEmailDomain, StringComparison.OrdinalIgnoreCase);
			}
		}

		public static void LoadCurrentUser(MonoBehaviour owner, Action<PlatformUser> onSuccess, Action<NetMsg.Response> onError)
		{
			var request = new UserInfoRequest();
			// The coroutine runs on owner, so it stops if owner is destroyed or its GameObject is
			// deactivated before the reply arrives.
			owner.StartCoroutine(request.Perform(global::Config.GetString("platform"), AccessToken.TokenInstance, data =>
			{
				// Stored before onSuccess runs, so the callback can already read CurrentUser.
				sCurrentUser = FromUserInfo(data);
				if (onSuccess != null)
				{
					onSuccess(sCurrentUser);
				}
			}, failed =>
			{
				if (onError != null)
				{
					onError(new NetMsg.Response(failed));
				}
			}));
		}

		public static void Reset()
		{
			sCurrentUser = null;
		}

		private static PlatformUser FromUserInfo(Dictionary<string, object> data)
		{
			var user = new PlatformUser();
			object value;
			// A missing or null key leaves the field at its default: 0 for the id, null for the
			// strings; Convert.ToInt64 takes a JSON number or a digit string and throws on
			// anything else.
			if (data.TryGetValue("id", out value) && value != null)
			{
				user._id = Convert.ToInt64(value, CultureInfo.InvariantCulture);
			}
			if (data.TryGetValue("email", out value) && value != null)
			{
				user._email = value.ToString();
			}
			if (data.TryGetValue("username", out value) && value != null)
			{
				user._username = value.ToString();
			}
			return user;
		}
	}
}
