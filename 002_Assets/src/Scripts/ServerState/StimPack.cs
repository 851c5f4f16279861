/*
 * Holds a timed stim pack. While ends_at lies in the future, it discounts energy costs by a
 * percentage; it also carries multipliers for nonpremium currency and crew XP.
 */
using System;

public class StimPack : JsonSerializable.ISerializable
{
    public Timestamp ends_at;				// New server term: ends_in
    public int energyDiscount;				// New server term: energy_discount
    public float nonpremiumCurrencyMultiplier;	// New server term: nonpremium_currency_multiplier
    public float crewXpMultiplier;				// New server term: crew_xp_multiplier

    public StimPack() { }

    public bool IsActive {
        get {
            // Active until the ends_at timestamp has been reached.
            return ends_at.IsIncomplete;
        }
    }

    public void Serialize(JsonSerializable.IStreamSerializer s)
    {
        s.SerializeTimestamp("ends_in", ref ends_at);
        s.Serialize("energy_discount", ref energyDiscount);
        s.Serialize("nonpremium_currency_multiplier", ref nonpremiumCurrencyMultiplier);
        s.Serialize("crew_xp_multiplier", ref crewXpMultiplier);
    }

    public int DiscountForEnergyCost(int energyCost) {
        // Integer math truncates: a cost of 15 at 20% gives 3, and 7 at 25% gives 1. An inactive
        // pack gives 0.
        return IsActive ? (energyCost * energyDiscount) / 100 : 0;
    }

    public string GetDebugInfo() {
        return String.Format("active for: {0}\nenergy discount: {1}%\nNonpremium currency multiplier: {2:0.##}\nCrew XP multiplier: {3:0.##}", ends_at.FormatSecondsFromNow(), energyDiscount, nonpremiumCurrencyMultiplier, crewXpMultiplier);
    }
}
