/// <summary>
/// Currency kinds; NonPremium shares Nonpremium's value as an alias.
/// </summary>
public enum Currency
{
	Invalid,
	Nonpremium,
	NonPremium = Nonpremium,
	PremiumEarnable,
	PremiumPurchasable,
	Honor,
	Energy,
	CadetTickets,
	PvpTickets,
	EventTickets,
	Intel,
	ShuttleRentalTokens
}
