// Stand-in for the platform server: its accounts (data/accounts.json), guests, and the access tokens it issues.
// A token names its holder and is signed, so a restarted server still knows the sign-in a device kept.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace Stubs.Server
{
	public sealed class Identity
	{
		public long dbid;
		public string email;
		public string username;
		public string password;
		public bool guest;
		public readonly Dictionary<string, string> thirdParty = new Dictionary<string, string>();

		public JsonObject ToJson()
		{
			return JsonData.Object("id", dbid, "email", email, "username", username);
		}
	}

	public sealed class Platform
	{
		const long FirstGuestDbid = 900001;
		static readonly byte[] sSecret = Encoding.UTF8.GetBytes("stand-in platform server");

		readonly Dictionary<long, Identity> _identities = new Dictionary<long, Identity>();
		int _nonce;

		public IEnumerable<Identity> Identities
		{
			get { return _identities.Values; }
		}

		// {"dbid", "email", "username", "password", "thirdparty": {name: uid}}
		public void AddAccount(JsonObject account)
		{
			var identity = new Identity
			{
				dbid = JsonData.Long(account, "dbid"),
				email = JsonData.Str(account, "email"),
				username = JsonData.Str(account, "username") ?? JsonData.Str(account, "email"),
				password = JsonData.Str(account, "password")
			};
			var thirdParty = JsonData.Obj(account, "thirdparty");
			if (thirdParty != null)
			{
				foreach (var pair in thirdParty)
				{
					identity.thirdParty[pair.Key] = pair.Value.ToString();
				}
			}
			_identities[identity.dbid] = identity;
		}

		public Identity Find(long dbid)
		{
			Identity identity;
			return _identities.TryGetValue(dbid, out identity) ? identity : null;
		}

		// By username or email, any case.
		public Identity FindByLogin(string login)
		{
			if (string.IsNullOrEmpty(login))
			{
				return null;
			}
			foreach (var identity in _identities.Values)
			{
				if (!identity.guest && (string.Equals(identity.email, login, StringComparison.OrdinalIgnoreCase) || string.Equals(identity.username, login, StringComparison.OrdinalIgnoreCase)))
				{
					return identity;
				}
			}
			return null;
		}

		public Identity FindByThirdParty(string name, string uid)
		{
			foreach (var identity in _identities.Values)
			{
				string known;
				if (identity.thirdParty.TryGetValue(name ?? "", out known) && known == uid)
				{
					return identity;
				}
			}
			return null;
		}

		public Identity NewGuest()
		{
			long dbid = FirstGuestDbid;
			while (_identities.ContainsKey(dbid))
			{
				dbid++;
			}
			return AddGuest(dbid);
		}

		Identity AddGuest(long dbid)
		{
			var identity = new Identity { dbid = dbid, guest = true, email = dbid + "@guest.example", username = "guest" + dbid };
			_identities[dbid] = identity;
			return identity;
		}

		public string IssueToken(Identity identity)
		{
			var body = identity.dbid + "." + (identity.guest ? "g" : "a") + (++_nonce) + Guid.NewGuid().ToString("N").Substring(0, 8);
			return body + "." + Sign(body);
		}

		// The holder of a token this platform signed, or null.
		public Identity Identify(string token)
		{
			if (string.IsNullOrEmpty(token))
			{
				return null;
			}
			int last = token.LastIndexOf('.');
			if (last <= 0 || Sign(token.Substring(0, last)) != token.Substring(last + 1))
			{
				return null;
			}
			var parts = token.Split('.');
			long dbid;
			if (parts.Length != 3 || !long.TryParse(parts[0], out dbid))
			{
				return null;
			}
			var identity = Find(dbid);
			if (identity == null && parts[1].StartsWith("g", StringComparison.Ordinal))
			{
				identity = AddGuest(dbid);
			}
			return identity;
		}

		static string Sign(string body)
		{
			using (var hmac = new HMACSHA256(sSecret))
			{
				return Convert.ToHexString(hmac.ComputeHash(Encoding.UTF8.GetBytes(body))).Substring(0, 24).ToLowerInvariant();
			}
		}
	}
}
