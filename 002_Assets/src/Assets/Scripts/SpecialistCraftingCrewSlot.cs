/*
 * A crew slot for a crafting recipe's jackpot skills. Set shows the jackpot skills and clears the
 * crew, and the crew picker sorts candidates by the jackpot's skill value.
 */
using System.Collections.Generic;
using TelveVia.ItemUtils;

public class SpecialistCraftingCrewSlot : CrewSlot
{
	private CraftRecipe _recipe;

	public void Set(CraftRecipe recipe)
	{
		_recipe = recipe;
		Set(recipe != null && recipe.jackpot != null ? recipe.jackpot.skills : null);
		SetCrew(null);
	}

	public List<Skill> GetSkills()
	{
		return _recipe != null && _recipe.jackpot != null ? _recipe.jackpot.GetAllSkills() : new List<Skill>();
	}

	public float SkillValue()
	{
		return _recipe != null && _recipe.jackpot != null ? _recipe.jackpot.CalcSkillValue(crewCard.crew) : 0f;
	}

	protected override SelectCrewPanel.Builder SelectCrewBuilder()
	{
		return base.SelectCrewBuilder().CrewSorter(CompareBySkillValue);
	}

	private int CompareBySkillValue(Crew c1, Crew c2)
	{
		if (_recipe == null || _recipe.jackpot == null)
		{
			return 0;
		}
		// Sorts by skill value descending, then by higher maxRarity. For example, values 30 and 50
		// put the 50 first. Without a recipe or jackpot, all crew compare equal.
		int result = _recipe.jackpot.CalcSkillValue(c2).CompareTo(_recipe.jackpot.CalcSkillValue(c1));
		return result != 0 ? result : c2.maxRarity.CompareTo(c1.maxRarity);
	}
}
