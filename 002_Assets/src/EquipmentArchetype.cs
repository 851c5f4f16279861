/*
 * Describes an equipment type read from JSON: its identity, rarity, skill bonuses, item sources
 * and crafting recipe. Craftability and craft cost come from the server-provided configuration and
 * recipe tree, keyed by the archetype id. BuildDescription turns the bonuses into a localized
 * one-line summary.
 */
using TalreRia.Logic;
using DisruptorUnity3d;
using System.Collections.Generic;
using System.Text;

public sealed class EquipmentArchetype : JsonSerializable.ISerializable {
    public int id;
    public string symbol;
    public ItemType type;
    public string name;
    public string shortName;
    public ImageRef icon;
    public string flavor;
    public int rarity;
    public Dictionary<Skill, SkillValue> bonuses;
    public List<ItemSource> sources;
    public CraftRecipe recipe;

    public EquipmentArchetype() {
    }

    public Cost CraftCost {
        get { return ConfigFromServer.Instance.craftConfig.CostToCraft(this); }
    }

    public void Serialize(JsonSerializable.IStreamSerializer s) {
        s.Serialize("id", ref id);
        s.Serialize("symbol", ref symbol);
        s.SerializeEnum("type", ref type);
        s.Serialize("name", ref name);
        s.Serialize("short_name", ref shortName);
        s.Serialize("icon", ref icon);
        s.Serialize("flavor", ref flavor);
        s.Serialize("rarity", ref rarity);

        Dictionary<string, int> tempbonuses = null;
        // Bonuses arrive keyed by id and are converted to skill keys; when the call returns false,
        // the dictionary already held is kept.
        if (s.SerializeDictionary("bonuses", ref tempbonuses)) {
            bonuses = SkillValue.FromIds(tempbonuses);
        }

        // Each source entry is built through ItemSource.Factory, so different kinds of source can
        // share one list.
        s.SerializePolymorphicList("item_sources", ref sources, new JsonSerializable.PolymorphicFactory<object>(ItemSource.Factory));

        s.Serialize("recipe", ref recipe);
    }

    public string BuildDescription() {
        StringBuilder description = new StringBuilder();
        if (bonuses != null) {
            LanguageManager lm = LanguageManager.instance;
            foreach (var kvp in bonuses) {
                if (description.Length > 0) {
                    description.Append(", ");
                }
                ConfigFromServer.StatsConfig.StatDescription stat;
                // Each bonus whose stat has a description is written as a plus sign, the bonus
                // value and the localized stat name, with entries separated by ", "; bonuses
                // without a description add no text.
                if (ConfigFromServer.Instance.statsConfig.statDescriptions.TryGetValue((int)kvp.Key, out stat)) {
                    description.AppendFormat("+{0} {1}", kvp.Value, lm.GetValue(stat.symbol));
                }
            }
        }
        return description.ToString();
    }

    public bool IsCraftable() {
        return ConfigFromServer.RecipeTree.IsCraftable(id);
    }

    // Equipment can be crafted if it can be crafted directly, or may be crafted indirectly.
    public bool CanCraft(bool directly = false) {
        // Passing true uses only the direct check; the default uses the recipe tree's indirect
        // check.
        if (directly) {
            return ConfigFromServer.RecipeTree.CanCraftDirectly(id);
        }

        return ConfigFromServer.RecipeTree.CanCraftIndirectly(id);
    }

    public bool HasRecipeTraitBonuses() {
        // Each link in the chain is checked for null, so a missing recipe, jackpot or list reads
        // as false.
        return recipe != null && recipe.jackpot != null && recipe.jackpot.trait_bonuses != null && recipe.jackpot.trait_bonuses.Count > 0;
    }

    public RecipeTree.ArchetypeRecipe CraftRecipe() {
        return ConfigFromServer.RecipeTree.FindArchetypeRecipe(id);
    }

    // An archetype without a symbol has not been fully serialized yet.
    public bool IncompleteSerialization() {
        return (symbol == null);
    }
}
