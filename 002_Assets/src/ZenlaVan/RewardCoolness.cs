/*
 * Maps a reward to an integer score from its reward type and rarity, and for some types also its
 * item type or currency symbol. A nested switch picks a type factor, and the factor is then
 * combined with the rarity into one number.
 */
using System;

//This class returns a coolness factor for each reward.

public class Coolness
{
	public Coolness()
	{
	}

	/// <summary>
	/// symbol is read only for currency rewards, and itemType only for item rewards.
	/// </summary>
	public static int CalculateCoolFactor(string symbol, Reward.Type rewardType, ItemType itemType, int rarity)
	{
		// Stays at 100 when no branch sets it, for example an unlisted item type or a currency
		// that matches no case.
		int typeFactor = 100;
		
		switch (rewardType)
		{
		case Reward.Type.Event:
			typeFactor = 1;
			break;
		case Reward.Type.pack:
			typeFactor = 2;
			break;
		case Reward.Type.bundle:
			// A bundle's factor depends on rarity, and rarity 0 and unlisted values share the last
			// case.
			switch (rarity)
			{
			case 4:
				typeFactor = 3;
				break;
			case 3:
				typeFactor = 8;
				break;
			case 2:
			case 1:
				typeFactor = 11;
				break;
			case 0:
			default:
				typeFactor = 21;
				break;
			}

			break;
		case Reward.Type.ship:
			typeFactor = 5;
			break;
		case Reward.Type.crew:

			switch (rarity)
			{
			case 5:
			case 4:
				typeFactor = 6;
				break;
			case 3:
				typeFactor = 9;
				break;
			case 2:
			case 1:
			default:
				typeFactor = 17;
				break;
			}

			break;
		case Reward.Type.schematic:
			switch (rarity)
			{
			case 5:
			case 4:
				typeFactor = 7;
				break;
			case 3:
				typeFactor = 10;
				break;
			case 2:
			case 1:
			default:
				typeFactor = 19;
				break;
			}
			break;
		case Reward.Type.currency:
		{
			Currency currency = CurrencyUtils.FromString(symbol);

			switch (currency)
			{
			case Currency.PremiumPurchasable:
				typeFactor = 4;
				break;
			case Currency.Honor:
				typeFactor = 8;
				break;
			case Currency.PremiumEarnable:
				typeFactor = 12;
				break;
			case Currency.Nonpremium:
				typeFactor = 26;
				break;
			}
			break;
		}
		case Reward.Type.item:
			switch (itemType)
			{
			case ItemType.CrewExperienceTraining:
				switch (rarity)
				{
				case 4:
				case 5:
					typeFactor = 16;
					break;
				default:
					typeFactor = 23;
					break;
				}
				break;
			case ItemType.HonorableCitation:
				switch (rarity)
				{
				case 4:
				case 5:
					typeFactor = 15;
					break;
				default:
					typeFactor = 22;
					break;
				}
				break;
			case ItemType.ShuttleToken:
				typeFactor = 25;
				break;
			case ItemType.Equipment:
				switch (rarity)
				{
				case 3:
				case 4:
				case 5:
					typeFactor = 13;
					break;
				default:
					typeFactor = 20;
					break;
				}
				break;
			case ItemType.ShuttleConsumable:
				switch (rarity)
				{
				case 4:
				case 5:
					typeFactor = 15;
					break;
				default:
					typeFactor = 22;
					break;
				}
				break;
				
			case ItemType.VoyageConsumable:
				typeFactor = 5;
				break;
			}
			break;
		case Reward.Type.conflict_energy:
			typeFactor = 24;
			break;
		case Reward.Type.faction:
			typeFactor = 27;
			break;
		case Reward.Type.dispute:
			typeFactor = 28;
			break;
		}
		
		// For a crew reward of rarity 5, the factor is 6, giving 60 + 4 = 64. While rarity is
		// between 0 and 9, the second term stays in 0 to 9. Scores therefore group by type factor
		// first, and within one factor a higher rarity gives a lower score.
		return (typeFactor * 10) + (9-rarity);
	}
}
