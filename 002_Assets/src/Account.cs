/*
 * Holds the signed-in player's account state as one shared instance that server messages fill
 * through Serialize, field by field, by JSON key. Serialize copies identity, nested sub-objects,
 * currencies and VIP data, then raises change events, calls AfterLoad, marks the account loaded
 * and raises OnLoaded, in that order. Instance creates the shared object on first use through
 * NetMsg.GetFirstAvailableInstance; FullReset drops it, while Reset keeps it but clears the
 * character. The query helpers read fleet and squad roles, balances for each Currency kind, and
 * unlock checks against ConfigFromServer tables indexed by vipLevel or character level.
 */
using System;
using System.Collections.Generic;
using TalreRia;

[System.Serializable]
public class Account : NetMsg.RootObject, JsonSerializable.ISerializable
{
	public int id;
	public int money;
	public int premiumPurchasable;
	public int premiumEarnable;
	public int honor;
	public int shuttleRentalTokens;
	public int vipPoints;
	public int vipLevel;
	public int previousVipLevel;
	public List<CurrencyExchange> currencyExchanges;
	public int replicatorLimit;
	public int replicatorUsesToday;
	public long dbid;
	public string lang;
	public string timezone;
	public string locale;
	public bool npe_complete;
	public bool deferLanguageUpdate;
	/// <summary>
	/// Set only at the end of Serialize and read by the static Loaded property, so it stays false
	/// until the first full message has been applied.
	/// </summary>
	private bool _loaded = false;

	public event Action OnMoneyChange;
	public event Action OnVipLevelChange;
	public event Action OnNPECompleteChange;
	public event Action OnPlayerStart;
	/// <summary>
	/// Sub-objects start allocated so Serialize can fill them in place through ref, and helpers
	/// such as GetFleetId and InFleet find them non-null before any message arrives.
	/// </summary>
	public Character character = new Character();
	public Fleet.FleetInfo fleetInfo = new Fleet.FleetInfo();
	public Friend.Summary friendInfo = new Friend.Summary();
	public Mailbox.Counts mailboxCounts = new Mailbox.Counts();
	public Mailbox.Counts fleetInviteCounts = new Mailbox.Counts();
	public Entitlements.EntitlementInfo entitlements = new Entitlements.EntitlementInfo();
	public ChatInfoList chats = new ChatInfoList();
	public CommerceInfo commerce = new CommerceInfo();
	public LocationInfoList locationInfo = new LocationInfoList();
	public PlayerEnvironment environment = new PlayerEnvironment();
	public MOTD motd = new MOTD();
	public List<Community> communityLinks = new List<Community>();
	public AdaptiveOffer adaptiveOffer = new AdaptiveOffer();
	public bool playerStarted = false;
	public Fleet.FleetInfo squadInfo = new Fleet.FleetInfo();
	public List<CrewAvatar> allCrewAvatars = new List<CrewAvatar>();

	public event Action OnLoaded;

	public void Serialize(JsonSerializable.IStreamSerializer s)
	{
		s.Serialize("id", ref id);
		s.Serialize("dbid", ref dbid);
		// A true result from Serialize is taken to mean this message carried the field, so the
		// language is applied only then, and only while deferLanguageUpdate is off.
		if (s.Serialize("lang", ref lang) && !deferLanguageUpdate)
		{
			LanguageManager.SetLanguage(lang);
		}
		s.Serialize("timezone", ref timezone);
		s.Serialize("locale", ref locale);
		s.Serialize("character", ref character);
		s.Serialize("fleet", ref fleetInfo);
		s.Serialize("squad", ref squadInfo);
		s.Serialize("friends", ref friendInfo);
		s.Serialize("mailbox", ref mailboxCounts);
		s.Serialize("fleet_invite", ref fleetInviteCounts);
		s.Serialize("entitlements", ref entitlements);
		s.Serialize("chats", ref chats);
		s.Serialize("commerce", ref commerce);
		s.Serialize("locationInfo", ref locationInfo);
		s.Serialize("environment", ref environment);
		s.Serialize("motd", ref motd);
		s.Serialize("adaptive_offer", ref adaptiveOffer);
		s.SerializeList("community_links", ref communityLinks);

		// The results are combined with |= and not ||, so every currency field is still read after
		// one reports true. With || the fields after "money" would be skipped whenever money was
		// present.
		bool mod = false;
		bool npe_complete_changed = s.Serialize("npe_complete", ref npe_complete);
		mod |= s.Serialize("money", ref money);
		mod |= s.Serialize("premium_purchasable", ref premiumPurchasable);
		mod |= s.Serialize("premium_earnable", ref premiumEarnable);
		mod |= s.Serialize("honor", ref honor);
		mod |= s.Serialize("shuttle_rental_tokens", ref shuttleRentalTokens);

		// Fires at most once per message, even when several currencies changed together.
		if (mod && OnMoneyChange != null)
		{
			OnMoneyChange();
		}

		s.SerializeList("currency_exchanges", ref currencyExchanges);
		s.Serialize("replicator_limit", ref replicatorLimit);
		s.Serialize("replicator_uses_today", ref replicatorUsesToday);
		s.Serialize("vip_points", ref vipPoints);
		// The old level is captured before reading so only a rise fires the event: 3 to 4 fires
		// it, while 4 to 4 or 4 to 2 does not.
		previousVipLevel = vipLevel;
		s.Serialize("vip_level", ref vipLevel);
		if (vipLevel > previousVipLevel)
		{
			if (OnVipLevelChange != null)
			{
				OnVipLevelChange();
			}
		}
		// The NPE event is raised after the currencies and VIP fields are read, so handlers see
		// the rest of the message already applied.
		if (npe_complete_changed)
		{
			if (OnNPECompleteChange != null)
			{
				OnNPECompleteChange();
			}
		}
		// _loaded is set before OnLoaded fires, so listeners that check Account.Loaded see true.
		AfterLoad();
		_loaded = true;
		if (OnLoaded != null)
		{
			OnLoaded();
		}
	}

	private static Account sInstance = null;

	/// <summary>
	/// Creates the instance on first access, so callers do not need to call InitInstance first.
	/// </summary>
	public static Account Instance
	{
		get
		{
			if (sInstance == null)
			{
				InitInstance();
			}
			return sInstance;
		}
	}

	public static bool Loaded
	{
		get { return (sInstance != null && sInstance._loaded); }
	}


	/// <summary>
	/// Keeps the instance and its event subscribers but sets character to null and re-enables
	/// language updates for the next message.
	/// </summary>
	public static void Reset()
	{
		if (sInstance != null)
		{
			sInstance.character = null;
			sInstance.deferLanguageUpdate = false;
		}
	}

	/// <summary>
	/// Discards the instance entirely, so Loaded turns false and the next Instance access creates a
	/// new one.
	/// </summary>
	public static void FullReset()
	{
		sInstance = null;
	}

	/// <summary>
	/// Unlike Serialize, this raises OnNPECompleteChange even when the value is unchanged.
	/// </summary>
	public void SetNPEComplete(bool value)
	{
		npe_complete = value;
		if (OnNPECompleteChange != null)
		{
			OnNPECompleteChange();
		}
	}

	/// <summary>
	/// Returns 0 when there is no fleet info; GetSquadId below follows the same rule for squads.
	/// </summary>
	public long GetFleetId()
	{
		if (fleetInfo != null)
		{
			return fleetInfo.fleetID;
		}
		return 0L;
	}

	public long GetSquadId()
	{
		if (squadInfo != null)
		{
			return squadInfo.fleetID;
		}
		return 0L;
	}

	public bool InFleet()
	{
		if (fleetInfo != null && fleetInfo.IsMember())
		{
			return true;
		}
		return false;
	}

	public bool IsFleetLeaderOrOfficer()
	{
		if (fleetInfo == null)
		{
			return false;
		}
		if (fleetInfo.IsLeader())
		{
			return true;
		}
		if (fleetInfo.IsOfficer())
		{
			return true;
		}
		return false;
	}

	public bool IsFleetLeader()
	{
		if (fleetInfo != null && fleetInfo.IsLeader())
		{
			return true;
		}
		return false;
	}

	public bool IsFleetOfficer()
	{
		if (fleetInfo != null && fleetInfo.IsOfficer())
		{
			return true;
		}
		return false;
	}

	public bool InSquadron()
	{
		if (squadInfo != null && squadInfo.IsMember())
		{
			return true;
		}
		return false;
	}

	public bool IsSquadLeader()
	{
		if (squadInfo != null && squadInfo.IsLeader())
		{
			return true;
		}
		return false;
	}

	public override string GetObjectTypeName()
	{
		return "player";
	}

	/// <summary>
	/// Account-level currencies come from this object's fields, and ticket-style currencies come
	/// from the character's balances. Intel is read from the current event, and any other kind
	/// yields 0.
	/// </summary>
	public int GetCurrency(Currency currency)
	{
		switch (currency)
		{
			case Currency.Nonpremium:
			{
				return money;
			}
			case Currency.PremiumEarnable:
			{
				return premiumEarnable;
			}
			case Currency.PremiumPurchasable:
			{
				return premiumPurchasable;
			}
			case Currency.ShuttleRentalTokens:
			{
				return shuttleRentalTokens;
			}
			case Currency.Honor:
			{
				return honor;
			}
			case Currency.Energy:
			{
				return character.energy.Balance;
			}
			case Currency.CadetTickets:
			{
				return character.cadetTickets.Balance;
			}
			case Currency.PvpTickets:
			{
				return character.pvpTickets.Balance;
			}
			case Currency.EventTickets:
			{
				return character.eventTickets.Balance;
			}
			case Currency.Intel:
			{
				GameEvent ge = character.GetCurrentEvent();
				// Intel counts only while an event is current, running and in its skirmish phase;
				// otherwise the balance reads as 0.
				if (ge == null || !ge.IsRunning() || !ge.IsSkirmishPhase)
				{
					return 0;
				}
				// The cast expects skirmish content whenever the event is in its skirmish phase.
				GameEvent.SkirmishEventContent content = (GameEvent.SkirmishEventContent)ge.content;
				if (content == null || content.currency == null)
				{
					return 0;
				}
				return content.currency.Balance;
			}
			default:
			{
				return 0;
			}
		}
	}

	public bool HasAdmin()
	{
		return entitlements.GetClaimed().Contains("game_admin_permission");
	}

	/// <summary>
	/// For example, 3 uses against a limit of 3 counts as maxed. A limit of 0 counts as maxed from
	/// the start.
	/// </summary>
	public bool HasMaxedOutReplicatorUsage()
	{
		return (replicatorUsesToday >= replicatorLimit);
	}

	public bool RmtEnabled()
	{
		if (HasAdmin())
		{
			return true;
		}
		return true;
	}

	/// <summary>
	/// A null cost is treated as free and always payable.
	/// </summary>
	public bool CanPay(Cost cost)
	{
		if (cost == null)
		{
			return true;
		}
		return CanPay(cost.Currency, cost.Amount);
	}

	/// <summary>
	/// Currencies that GetCurrency does not map read as 0, so they pass only for amounts of 0 or
	/// less.
	/// </summary>
	public bool CanPay(Currency currency, int amount)
	{
		return (GetCurrency(currency) >= amount);
	}

	public int MinimumCrewLevelForAvatar
	{
		get {
			// The table is indexed by vipLevel, so the level must lie within the table's bounds.
			return ConfigFromServer.Instance.vip.values.minimumCrewLevelForAvatar[vipLevel];
		}
	}

	public int BonusDilithium(int vipPoints)
	{
		int percent = ConfigFromServer.Instance.vip.values.bonusPremiumPurchasable[vipLevel];
		// Integer division truncates: for 250 points at 15 percent, 3750 / 100 gives 37.
		return (vipPoints * percent / 100);
	}

	private CurrencyExchange FindExchange(Currency currency)
	{
		// Returns the first exchange whose output is the given currency, or null if none matches.
		return currencyExchanges.Find(exchange => exchange.output == currency);
	}

	public bool VIPUnlocked(string key)
	{
		// An unlock key missing from the config is treated as locked.
		if (ConfigFromServer.Instance.vip.unlocks.ContainsKey(key))
		{
			return vipLevel >= ConfigFromServer.Instance.vip.unlocks[key].level;
		}
		return false;
	}

	/// <summary>
	/// Only the four timed character balances have timer text; every other currency returns null.
	/// </summary>
	public string CurrencyTimerText(Currency currency)
	{
		switch (currency)
		{
			case Currency.Energy:
			{
				return character.energy.BuildTimerText();
			}
			case Currency.CadetTickets:
			{
				return character.cadetTickets.BuildTimerText();
			}
			case Currency.PvpTickets:
			{
				return character.pvpTickets.BuildTimerText();
			}
			case Currency.EventTickets:
			{
				return character.eventTickets.BuildTimerText();
			}
			default:
			{
				return null;
			}
		}
	}

	public bool CanExchange(Cost cost, out CurrencyExchange.Prediction prediction)
	{
		// The prediction is always assigned, so callers get an empty one when no exchange exists
		// and the method returns false.
		prediction = new CurrencyExchange.Prediction();
		CurrencyExchange exchange = FindExchange(cost.Currency);
		if (exchange != null)
		{
			prediction = exchange.PredictExchange(cost);
			return true;
		}
		return false;
	}

	public bool ExchangeRate(Currency currency, int numExchanges, out CurrencyExchange.Prediction prediction)
	{
		prediction = new CurrencyExchange.Prediction();
		CurrencyExchange exchange = FindExchange(currency);
		if (exchange != null)
		{
			prediction = exchange.ExchangeRate(numExchanges);
			return true;
		}
		return false;
	}

	public void ExecuteExchange(Currency source, Currency target, int count, Action success = null)
	{
		// The success callback receives no response data, and failures go to
		// ErrorPanel.DoStandardErrorUnlockUI.
		CommerceMessages.ExecuteExchange(source, target, count,
			delegate(NetMsg.Response response)
		{
			if (success != null)
			{
				success();
			}
		}, ErrorPanel.DoStandardErrorUnlockUI
		);
	}

	public bool CanParticipateInEvents()
	{
		int minLevel;
		return CanParticipateInEvents(out minLevel);
	}

	public bool CanParticipateInEvents(out int minLevel)
	{
		// Events also require the new-player experience to be complete, beyond the level gate.
		return CanParticipate("gf_events", out minLevel) && npe_complete;
	}

	public bool CanParticipateInFleets(out int minLevel)
	{
		return CanParticipate("gf_fleets", out minLevel);
	}

	public bool CanParticipateInGauntlet(out int minLevel)
	{
		return CanParticipate("gf_gauntlet", out minLevel);
	}

	public bool CanParticipateInCadetChallenges(out int minLevel)
	{
		return CanParticipate("gf_cadet_challenge", out minLevel);
	}

	public bool CanParticipate(string featureKey, out int minLevel)
	{
		// minLevel is filled even when the check fails, so callers can show the level required.
		minLevel = ConfigFromServer.Instance.featuresUnlockConfig.GetUnlockLevelForFeature(featureKey);
		return character.level >= minLevel;
	}

	public void DispatchPlayerStart()
	{
		// The flag is set before the event fires, so handlers already see playerStarted as true.
		playerStarted = true;
		if (OnPlayerStart != null)
		{
			OnPlayerStart();
		}
	}

	public bool GetCrewAvatarForSymbol(string crewSymbol, out CrewAvatar avatarOut)
	{
		// Searches linearly and returns the first avatar with that symbol. A null list or no match
		// returns false with a null out value.
		avatarOut = null;
		if (allCrewAvatars == null)
		{
			return false;
		}

		for (int i = 0; i < allCrewAvatars.Count; i++)
		{
			CrewAvatar crewAvatar = allCrewAvatars[i];
			if (crewAvatar.symbol == crewSymbol)
			{
				avatarOut = crewAvatar;
				return true;
			}
		}

		return false;
	}

	public static void InitInstance()
	{
		// Assigns only while no instance exists, so repeated calls keep the first one.
		if (sInstance == null)
		{
			sInstance = NetMsg.GetFirstAvailableInstance<Account>("player");
		}
	}
}
