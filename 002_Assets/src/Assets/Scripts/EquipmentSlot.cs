/*
 * A slot's level and archetype id, plus checks that decide how the slot can be filled: from the
 * character's items, through crafting, or neither.
 */
using System.Collections.Generic;
using static JsonSerializable;

public sealed class EquipmentSlot : ISerializable
{
	public int level;
	public int archetypeId;

	public void Serialize(IStreamSerializer s)
	{
		s.Serialize("level", ref level);
		s.Serialize("archetype", ref archetypeId);
	}

	public bool CanBeFilled(Character character)
	{
		return character.GetItemCount(archetypeId) > 0;
	}

	public bool CanFillViaCraft(RecipeTree recipeTree, out HashSet<int> componentWatchlist)
	{
		componentWatchlist = new HashSet<int>();
		return recipeTree != null && recipeTree.CanCraftIndirectly(archetypeId, componentWatchlist);
	}

	public EquipmentSlotPrefab.EquipState EquipState()
	{
		// The checks run in order: an owned item gives EQUIP, a craftable recipe path gives BUILD,
		// and anything else gives GET. The watchlist is discarded.
		if (CanBeFilled(Account.Instance.character))
		{
			return EquipmentSlotPrefab.EquipState.EQUIP;
		}
		HashSet<int> watchlist;
		if (CanFillViaCraft(ConfigFromServer.RecipeTree, out watchlist))
		{
			return EquipmentSlotPrefab.EquipState.BUILD;
		}
		return EquipmentSlotPrefab.EquipState.GET;
	}
}
