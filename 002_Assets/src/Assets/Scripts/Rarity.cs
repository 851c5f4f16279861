/// <summary>
/// Five rarity grades, declared from COMMON up to LEGENDARY with the values 0 to 4.
/// </summary>
public enum Rarity
{
	COMMON,
	UNCOMMON,
	RARE,
	SUPER_RARE,
	LEGENDARY
}
