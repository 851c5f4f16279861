using System;
using System.Collections.Generic;
using static JsonSerializable;

/// <summary>
/// Represent a recipe tree at the archetype level.<br/>
/// </summary>
public sealed class RecipeTree : ISerializable
{
	/// <summary>
	/// Ordered by id, because FindArchetypeRecipe binary-searches recipes; they must therefore
	/// arrive sorted by id or lookups miss.
	/// </summary>
	public sealed class ArchetypeRecipe : ISerializable, IComparable<ArchetypeRecipe>
	{
		public int id;
		public RecipeDemand[] recipe;

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("id", ref id);
			s.SerializeArray("recipe", ref recipe);
		}

		public int CompareTo(ArchetypeRecipe other)
		{
			return id.CompareTo(other.id);
		}
	}
		
	public ArchetypeRecipe[] recipes;
	/// <summary>
	/// Maps a component id to the recipes that consume it: each demand holds the output archetype
	/// and the count that recipe uses.
	/// </summary>
	public Dictionary<int, List<RecipeDemand>> reverseRecipes;

	public string digest;

	/// <summary>
	/// A shared scratch buffer, cleared at each public entry. Nested or concurrent checks would
	/// overwrite each other's reservations.
	/// </summary>
	private Dictionary<int, int> craftabilityInventoryOffsetWorkBuffer = new Dictionary<int, int>();

	private ArchetypeRecipe _recipeKey = new ArchetypeRecipe(); // used to avoid GC

	public void Serialize(IStreamSerializer s)
	{
		// The reverse index is rebuilt only when recipes were present in the stream; before that,
		// FindOutputs throws on the null map.
		if (s.SerializeArray("recipes", ref recipes)) {
			ReverseTree();
		}
		s.Serialize("digest", ref digest);
	}

	/// <summary>
	/// Returns null for an archetype that no recipe consumes.
	/// </summary>
	public int[] FindOutputs(int archetypeId)
	{
		List<RecipeDemand> result;
		if (!reverseRecipes.TryGetValue(archetypeId, out result))
			return null;
		
		var output = new int[result.Count];
		for (int i = 0; i < result.Count; ++i)
			output[i] = result[i].archetypeId;
		return output;
	}

	/// <summary>
	/// Return whether archetypeId can be crafted directly from the local character's inventory.
	/// </summary>
	public bool CanCraftDirectly(int archetypeId)
	{
		ArchetypeRecipe archetype = FindArchetypeRecipe(archetypeId);
		if (archetype == null)
			return false;

		craftabilityInventoryOffsetWorkBuffer.Clear();

		var character = Account.Instance.character;

		// Check that character has enough of each recipe component directly, maintaining the inventory offsets to avoid double counting.
		for (int i = 0; i < archetype.recipe.Length; ++i) {
			int inventoryOffset;
			craftabilityInventoryOffsetWorkBuffer.TryGetValue(archetype.recipe[i].archetypeId, out inventoryOffset);
			if (character.GetItemCount(archetype.recipe[i].archetypeId) - inventoryOffset < archetype.recipe[i].count) {
				return false;
			}
			craftabilityInventoryOffsetWorkBuffer[archetype.recipe[i].archetypeId] = inventoryOffset + archetype.recipe[i].count;
		}

		return true;
	}

	/// <summary>
	/// Return whether archetypeId can be crafted directly or recursively from the local character's inventory.
	/// Will optionally add each recipe component traversed to the componentWatchlist.
	/// </summary>
	public bool CanCraftIndirectly(int archetypeId, HashSet<int> componentWatchlist = null, int multiplier = 1,
		Dictionary<int, int> archetypesToBuild = null)
	{
		if (componentWatchlist != null) {
			componentWatchlist.Add(archetypeId);
		}

		ArchetypeRecipe archetype = FindArchetypeRecipe(archetypeId);
		if (archetype == null)
			return false;

		craftabilityInventoryOffsetWorkBuffer.Clear();

		if (archetypesToBuild != null)
			archetypesToBuild.Add(archetypeId, 1);

		return CanCraftIndirectlyInternal(archetype, Account.Instance.character, componentWatchlist, multiplier, archetypesToBuild);
	}

	/// <summary>
	/// multiplier is how many units of archetype are needed, and each component is scaled by it.
	/// </summary>
	private bool CanCraftIndirectlyInternal(ArchetypeRecipe archetype, Character character, HashSet<int> componentWatchlist = null, 
		int multiplier = 1, Dictionary<int, int> archetypesToBuild = null)
	{
		for (int i = 0; i < archetype.recipe.Length; ++i) {
			if (componentWatchlist != null) {
				componentWatchlist.Add(archetype.recipe[i].archetypeId);
			}

			int requiredVolume = archetype.recipe[i].count * multiplier;
			int inventoryOffset;
			craftabilityInventoryOffsetWorkBuffer.TryGetValue(archetype.recipe[i].archetypeId, out inventoryOffset);
			int itemCount = character.GetItemCount(archetype.recipe[i].archetypeId) - inventoryOffset;
			// All remaining stock is reserved and only the shortfall is crafted recursively.
			// Needing 2×3=6 with 4 held reserves 4 and recurses for 2.
			if (itemCount < requiredVolume) { // Atomic volume of component in inventory < required, attempt recursion.
				craftabilityInventoryOffsetWorkBuffer[archetype.recipe[i].archetypeId] = inventoryOffset + itemCount;
				ArchetypeRecipe recipe = FindArchetypeRecipe(archetype.recipe[i].archetypeId);
				if (recipe == null) {
					return false;
				}

				if (!CanCraftIndirectlyInternal(recipe, character, componentWatchlist, requiredVolume - itemCount, archetypesToBuild)) {
					return false;
				}

				// Recorded after the recursion succeeds. Repeated needs for the same component add
				// up.
				if (archetypesToBuild != null) {
					if (archetypesToBuild.ContainsKey(archetype.recipe[i].archetypeId))
						archetypesToBuild[archetype.recipe[i].archetypeId] += requiredVolume - itemCount;
					else
						archetypesToBuild.Add(archetype.recipe[i].archetypeId, requiredVolume - itemCount);
				}
			} else {
				// Adjust inventoryDelta for archetype.recipe[i].archetypeId (increase by requiredVolume).
				craftabilityInventoryOffsetWorkBuffer[archetype.recipe[i].archetypeId] = inventoryOffset + requiredVolume;
			}
		}
		return true;
	}

	/// <summary>
	/// Determine whether the given archetypeId can be used to craft forArchetypeId based on the character's inventory sharing future items
	/// that can be crafted.
	/// </summary>
	public bool CanUse(int archetypeId, int forArchetypeId)
	{
		ArchetypeRecipe forArchetype = FindArchetypeRecipe(forArchetypeId);
		if (forArchetype == null)
			return false;

		craftabilityInventoryOffsetWorkBuffer.Clear();

		return CanUseInternal(archetypeId, forArchetype, Account.Instance.character);
	}

	/// <summary>
	/// Returns true only where archetypeId is a component short in stock somewhere down the tree.
	/// Components already held are reserved and not searched.
	/// </summary>
	private bool CanUseInternal(int archetypeId, ArchetypeRecipe forArchetype, Character character)
	{
		// Check that the character has what is necessary for recipe component, or can build what they need for this component.
		for (int i = 0; i < forArchetype.recipe.Length; ++i) {
			int inventoryOffset;
			craftabilityInventoryOffsetWorkBuffer.TryGetValue(forArchetype.recipe[i].archetypeId, out inventoryOffset);
			if (character.GetItemCount(forArchetype.recipe[i].archetypeId) - inventoryOffset < forArchetype.recipe[i].count) { // Atomic volume of component in inventory < required, attempt recursion.
				if (forArchetype.recipe[i].archetypeId == archetypeId) { // We need this one to craft forArchetype, so it's usable.
					return true;
				}

				ArchetypeRecipe recipe = FindArchetypeRecipe(forArchetype.recipe[i].archetypeId);
				if (recipe != null && CanUseInternal(archetypeId, recipe, character)) {
					return true;
				}
			} else {
				// Adjust inventoryDelta for archetype.recipe[i].archetypeId (increase by required.count).
				craftabilityInventoryOffsetWorkBuffer[forArchetype.recipe[i].archetypeId] = inventoryOffset + forArchetype.recipe[i].count;
			}
		}

		return false;
	}

	public bool IsCraftable(int archetypeId)
	{
		return FindArchetypeRecipe(archetypeId) != null;
	}

	/// <summary>
	/// recipes must be loaded and sorted by id. The shared key makes this unsafe to call from
	/// overlapping lookups.
	/// </summary>
	public ArchetypeRecipe FindArchetypeRecipe(int archetypeId)
	{
		_recipeKey.id = archetypeId;
		int index = Array.BinarySearch(recipes, _recipeKey);
		if (index < 0)
			return null;
		return recipes[index];
	}

	private void ReverseTree()
	{
		reverseRecipes = new Dictionary<int, List<RecipeDemand>>();
		for (int i = 0; i < recipes.Length; ++i) {
			for (int j = 0; j < recipes[i].recipe.Length; ++j) {
				List<RecipeDemand> result;
				if (!reverseRecipes.TryGetValue(recipes[i].recipe[j].archetypeId, out result)) {
					result = new List<RecipeDemand>();
					reverseRecipes.Add(recipes[i].recipe[j].archetypeId, result);
				}
				result.Add(new RecipeDemand(recipes[i].id, recipes[i].recipe[j].count));
			}
		}
	}
}
