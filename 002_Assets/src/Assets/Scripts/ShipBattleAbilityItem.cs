/*
 * Fills one ability row of the ship battle UI from a UnitAction. The row hides itself when there
 * is no ability, and each optional text or icon is set only if it is assigned. The texts come from
 * LanguageManager keys built from the ability's condition and type. GetAbilityText can also be
 * called on its own.
 */
using ShipBattle;
using TMPro;
using UnityEngine;

public class ShipBattleAbilityItem : MonoBehaviour
{
	public WebSprite conditionIcon;
	public TextMeshProUGUI conditionTxt;
	public WebSprite statIcon;
	public TextMeshProUGUI abilityTxt;

	public void SetAbility(UnitAction action, ImageRef statImage)
	{
		Ability ability = action != null ? action.ability : null;
		gameObject.SetActive(ability != null);
		if (ability == null)
		{
			return;
		}

		if (conditionIcon != null)
		{
			// The condition icon shows only for abilities with a trigger condition; None gets the
			// always-trigger text instead.
			conditionIcon.gameObject.SetActive(ability.condition != UnitStatus.None);
			if (ability.condition != UnitStatus.None)
			{
				conditionIcon.ImageRef = ShipBattleStatusIcon.GetIconRef(ability.condition);
			}
		}
		if (conditionTxt != null)
		{
			conditionTxt.text = ability.condition == UnitStatus.None
				? LanguageManager.Get("AbilityTriggerAlways")
				: LanguageManager.Get("AbilityTrigger", LanguageManager.Get("ShipStatus" + ability.condition));
		}
		if (statIcon != null)
		{
			// The stat icon shows only for Boost abilities, though its image is set every time.
			statIcon.gameObject.SetActive(ability.type == AbilityType.Boost);
			statIcon.ImageRef = statImage;
		}
		if (abilityTxt != null)
		{
			abilityTxt.text = GetAbilityText(action, ability.amount);
		}
	}

	public static string GetAbilityText(UnitAction action, int amount)
	{
		if (action == null || action.ability == null)
		{
			return string.Empty;
		}
		AbilityType type = action.ability.type;
		// A Boost names the boosted stat from action.bonusType. Any other type uses the key
		// AbilityDesc plus the type name, with only the amount.
		if (type == AbilityType.Boost)
		{
			return LanguageManager.Get("AbilityDescBoost", amount, BattleStat.NameForStat(action.bonusType));
		}
		return LanguageManager.Get("AbilityDesc" + type, amount);
	}
}
