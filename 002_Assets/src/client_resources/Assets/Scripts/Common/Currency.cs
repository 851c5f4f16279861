/*
 * Maps currencies between server codes, symbol strings, localization keys and icon references. A
 * Cost pairs an amount with one currency and exposes those mappings through properties. Each
 * mapping is a fixed table, and any value it does not list falls back to Invalid, the "unknown"
 * key or a bug icon. The mappings do not all cover the same currencies, so a value that
 * round-trips through one may not through another.
 */
using System;
using static JsonSerializable;
using AssetBundles;

public static class CurrencyUtils
{
	/// <summary>
	/// Gives display order. Intel, EventTickets and ShuttleRentalTokens are not listed, and Invalid
	/// sorts last.
	/// </summary>
	public static Currency[] StandardSortOrder = new Currency[] {
		Currency.PremiumPurchasable,
		Currency.PremiumEarnable,
		Currency.Nonpremium,
		Currency.Honor,
		Currency.PvpTickets,
		Currency.CadetTickets,
		Currency.Energy,
		Currency.Invalid
	};

	/// <summary>
	/// Matches short server codes case-sensitively; code must not be null, since CompareTo is
	/// called on it. EventTickets and ShuttleRentalTokens have no code here and come back as
	/// Invalid.
	/// </summary>
	public static Currency FromCode( string code )
	{
		if (code.CompareTo("np") == 0)	return Currency.Nonpremium;
		if (code.CompareTo("pe") == 0)	return Currency.PremiumEarnable;
		if (code.CompareTo("honor") == 0)	return Currency.Honor;
		if (code.CompareTo("pp") == 0)	return Currency.PremiumPurchasable;
		if (code.CompareTo("en") == 0)	return Currency.Energy;
		if (code.CompareTo("ct") == 0)	return Currency.CadetTickets;
		if (code.CompareTo("pt") == 0)	return Currency.PvpTickets;
		if (code.CompareTo("it") == 0)	return Currency.Intel;

		return Currency.Invalid;
	}

	/// <summary>
	/// Case-insensitive, and the static string.Equals lets a null symbol fall through to Invalid.
	/// Only the two premium currencies accept both the joined and the underscored spelling; the
	/// ticket currencies accept only underscored names. ShuttleRentalTokens has no symbol here.
	/// </summary>
	public static Currency FromString( string symbol )
	{
		if      (string.Equals(symbol, "Nonpremium",      StringComparison.OrdinalIgnoreCase))	return Currency.Nonpremium;
        else if (string.Equals(symbol, "PremiumPurchasable", StringComparison.OrdinalIgnoreCase) || string.Equals(symbol, "premium_purchasable", StringComparison.OrdinalIgnoreCase)) return Currency.PremiumPurchasable;
        else if (string.Equals(symbol, "PremiumEarnable", StringComparison.OrdinalIgnoreCase) || string.Equals(symbol, "premium_earnable", StringComparison.OrdinalIgnoreCase)) return Currency.PremiumEarnable;
		else if (string.Equals(symbol, "Honor", StringComparison.OrdinalIgnoreCase))	        return Currency.Honor;
        else if (string.Equals(symbol, "Energy", StringComparison.OrdinalIgnoreCase))           return Currency.Energy;
        else if (string.Equals(symbol, "cadet_tickets", StringComparison.OrdinalIgnoreCase))    return Currency.CadetTickets;
        else if (string.Equals(symbol, "pvp_tickets", StringComparison.OrdinalIgnoreCase))      return Currency.PvpTickets;
        else if (string.Equals(symbol, "event_tickets", StringComparison.OrdinalIgnoreCase))    return Currency.EventTickets;
        else if (string.Equals(symbol, "intel", StringComparison.OrdinalIgnoreCase))            return Currency.Intel;

        return Currency.Invalid;
	}

    /// <summary>
    /// Each case picks a localization key rather than display text, and LanguageManager resolves
    /// it. Invalid and any unlisted value use the "unknown" key.
    /// </summary>
    public static string ToLocalizedName( Currency currency )
	{
        string str = null;
        switch (currency)
        {
        case Currency.Nonpremium:
            str = "Nonpremium";
            break;
        case Currency.PremiumEarnable:
            str = "PremiumEarnable";
            break;
        case Currency.PremiumPurchasable:
            str = "PremiumPurchasable";
            break;
        case Currency.Honor:
            str = "Honor";
            break;
        case Currency.Energy:
            str = "Energy";
            break;
        case Currency.CadetTickets:
            str = "CadetTickets";
            break;
        case Currency.PvpTickets:
            str = "PvpTickets";
            break;
        case Currency.EventTickets:
            str = "EventTickets";
            break;
        case Currency.Intel:
            str = "Intel";
            break;
        case Currency.ShuttleRentalTokens:
            str = "ShuttleRentalToken";
            break;
        default:
            str = "unknown";
            break;
        }
		return LanguageManager.Get(str);
	}

    public static string ToLocalizedShortName( Currency currency )
	{
        string str = null;
        switch (currency)
        {
        case Currency.Nonpremium:
            str = "NonpremiumShort";
            break;
        case Currency.PremiumEarnable:
            str = "PremiumEarnableShort";
            break;
        case Currency.PremiumPurchasable:
            str = "PremiumPurchasableShort";
            break;
        case Currency.Honor:
            str = "HonorShort";
            break;
        case Currency.Energy:
            str = "EnergyShort";
            break;
        case Currency.CadetTickets:
            str = "CadetTicketsShort";
            break;
        case Currency.PvpTickets:
            str = "PvpTicketsShort";
            break;
        case Currency.EventTickets:
            str = "EventTicketsShort";
            break;
        // Intel and ShuttleRentalTokens reuse their full-name keys here instead of a "Short"
        // variant.
        case Currency.Intel:
            str = "Intel";
            break;
        case Currency.ShuttleRentalTokens:
            str = "ShuttleRentalToken";
            break;
        default:
            str = "unknown";
            break;
        }
        return LanguageManager.Get(str);
	}

	public static string ToLocalizedFlavor( Currency currency )
	{
        string str = null;
        switch (currency)
        {
        case Currency.Nonpremium:
            str = "NonpremiumFlavor";
            break;
        case Currency.PremiumEarnable:
            str = "PremiumEarnableFlavor";
            break;
        case Currency.PremiumPurchasable:
            str = "PremiumPurchasableFlavor";
            break;
        case Currency.Honor:
            str = "HonorFlavor";
            break;
        case Currency.Energy:
            str = "EnergyFlavor";
            break;
        case Currency.CadetTickets:
            str = "CadetTicketsFlavor";
            break;
        case Currency.PvpTickets:
            str = "PvpTicketsFlavor";
            break;
        case Currency.EventTickets:
            str = "EventTicketsFlavor";
            break;
        case Currency.Intel:
            str = "IntelFlavor";
            break;
        case Currency.ShuttleRentalTokens:
            str = "ShuttleRentalTokenFlavor";
            break;
        default:
            str = "unknown";
            break;
        }
        return LanguageManager.Get(str);
	}

	/// <summary>
	/// Most icons are sprites in one shared atlas, but Intel is loaded by asset path with the
	/// single-argument ImageRef. Any unlisted currency, Invalid included, gets the bug icon.
	/// </summary>
	public static ImageRef ToIconRef( Currency currency )
	{
		switch (currency)
		{
			case Currency.Nonpremium:	    return new ImageRef( "soft_currency_icon", "atlas_stt_icons_info" );
			case Currency.PremiumEarnable:	return new ImageRef( "pe_currency_icon", "atlas_stt_icons_info" );
			case Currency.PremiumPurchasable:	return new ImageRef( "pp_currency_icon", "atlas_stt_icons_info" );
			case Currency.Honor:		    return new ImageRef( "honor_currency", "atlas_stt_icons_info" );
			case Currency.Energy:           return new ImageRef( "energy_icon", "atlas_stt_icons_info" );
			case Currency.CadetTickets:	    return new ImageRef( "cadet_icon", "atlas_stt_icons_info" );
			case Currency.PvpTickets:	    return new ImageRef( "fleetmarker_icon", "atlas_stt_icons_info" );
			case Currency.EventTickets:	    return new ImageRef( "event_expedition_ticket_icon", "atlas_stt_icons_info" );
			case Currency.Intel:	        return new ImageRef( "items/events/intel_currency.png" );
			case Currency.ShuttleRentalTokens: return new ImageRef( "shuttle_icon", "atlas_stt_icons_info" );
		}

		return new ImageRef( "bug_icon", "atlas_stt_icons_info" );
	}
}

public class Cost : ISerializable
{
	/// <summary>
	/// Premium here names only PremiumPurchasable, while the instance Premium property below also
	/// counts PremiumEarnable.
	/// </summary>
	public static class CurrencyTypeEnum
	{
		public const Currency Premium = Currency.PremiumPurchasable;
	}

	/// <summary>
	/// Set only by the two-argument constructor or by Serialize; the parameterless constructor
	/// leaves them at their defaults so that deserialization can fill them.
	/// </summary>
	private Currency currency;
	private int amount;

	public Cost() {}

	public Cost( int amount, Currency currency )
	{
		this.amount = amount;
		this.currency = currency;
	}

	public Currency Currency{
		get{return currency;}
	}
	public int Amount{
		get{return amount;}
	}

	public bool Premium{
		get{return currency == Currency.PremiumEarnable || Currency.PremiumPurchasable == currency;}
	}

	public bool Nonpremium{
		get{return currency == Currency.Nonpremium;}
	}

	public bool Honor{
		get{return currency == Currency.Honor;}
	}

	public string CurrencyLocalizedName{
		get{return CurrencyUtils.ToLocalizedName(currency);}
	}

	public string CurrencyLocalizedShortName{
		get{return CurrencyUtils.ToLocalizedShortName(currency);}
	}

	public ImageRef CurrencyIconRef{
		get{return CurrencyUtils.ToIconRef(currency);}
	}

	/// <summary>
	/// Uses the field keys "currency" and "amount", and the currency goes through SerializeEnum
	/// rather than a plain int.
	/// </summary>
	public void Serialize( IStreamSerializer s )
	{
		s.SerializeEnum( "currency", ref currency );
		s.Serialize( "amount", ref amount );
	}
}
