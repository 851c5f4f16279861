/*
 * Fills one stat row, made of an icon and a text label, either from the full StatType set or from
 * the condensed battle stat types. Both Set overloads choose the icon through an ImageRefForType
 * overload. The icons are shared static references into a single bundle, and any type without a
 * mapping falls back to the question icon. The label shows either a bare number, a localized
 * "name: value" pair, or a "+"-prefixed bonus, depending on the flags passed.
 */
using TMPro;
using UnityEngine;

public class BattleStat : MonoBehaviour
{
    public enum StatType
    {
        /// <summary>
        /// Numbering starts at 1, so a default (0) value matches no member and maps to the unknown
        /// icon.
        /// </summary>
        Shields = 1,
        Hull,
        Attack,
        Evasion,
        Accuracy,
        CritChance,
        CritBonus,
        AttacksPerSecond,
        ShieldRegen
    }

    private const string BUNDLE_NAME = "atlas_stt_icons_info";
    
    private static readonly ImageRef ACCURACY = new ImageRef("sb_accuracy", BUNDLE_NAME);
    private static readonly ImageRef ATTACK = new ImageRef("sb_torpedo_attack", BUNDLE_NAME);
    private static readonly ImageRef EVASION = new ImageRef("sb_evasion", BUNDLE_NAME);
    private static readonly ImageRef UNKNOWN = new ImageRef("question_icon", BUNDLE_NAME);
    private static readonly ImageRef ATTACKS_PER_SECOND = new ImageRef("sb_phaser_torpedo_attack", BUNDLE_NAME);
    private static readonly ImageRef CRIT_BONUS = new ImageRef("sb_crit_bonus", BUNDLE_NAME);
    private static readonly ImageRef CRIT_CHANCE = new ImageRef("sb_crit_chance_increase", BUNDLE_NAME);
    private static readonly ImageRef HULL = new ImageRef("ship_icon", BUNDLE_NAME);
    private static readonly ImageRef SHIELD_REGEN = new ImageRef("sb_shield_regeneration", BUNDLE_NAME);
    private static readonly ImageRef SHIELDS = new ImageRef("sb_shields", BUNDLE_NAME);

    public WebSprite icon;
    public TextMeshProUGUI label;

    public void Set(StatType type, int value, bool showCondensed = true, bool showName = true)
    {
        // Raw values are converted through the server-supplied ship config only in condensed mode;
        // otherwise the raw number is shown.
        int value2 = showCondensed ? ConfigFromServer.Instance.ship.RawToCondensed(value) : value;

        if (icon != null)
        {
            icon.ImageRef = ImageRefForType(type);

            // The icon appears only in condensed mode; the expanded form relies on the text name
            // instead.
            icon.gameObject.SetActive(showCondensed);
        }

        if (showCondensed)
        {
            label.text = value2.ToString();
        }
        else
        {
            // The localization key is "sb" plus the member name, for example Hull becomes
            // "sbHull", so renaming an enum member changes the key that is looked up.
            if (showName)
                label.text = string.Format("{0}: {1}",
                                           LanguageManager.Get("sb" + type.ToString()), value2.ToString());
            else
                label.text = value2.ToString();
        }
    }

    public void Set(ShipBattle.CondensedStatType type, int value, bool showCombined = false, ShipBattle.IStatBase statBase = null)
    {
        int combinedValue = value;
        // The bonus is applied only when combined display is requested and a stat base is
        // supplied. If showCombined is true but statBase is null, the raw value is shown without a
        // "+".
        if (showCombined && statBase != null)
        {
            combinedValue = statBase.CondensedWithBonus(type, value);
        }

        if (icon != null)
        {
            icon.ImageRef = ImageRefForType(type);
            icon.gameObject.SetActive(true);
        }

        if (showCombined)
        {
            label.text = combinedValue.ToString();
        }
        else
        {
            // Without combined display, the value is shown as an added bonus, for example 5
            // becomes "+5".
            label.text = "+" + combinedValue;
        }
    }

    /// <summary>
    /// Only Attack, Evasion and Accuracy have localized names; every other condensed type returns
    /// the literal "UNKNOWN".
    /// </summary>
    public static string NameForStat(ShipBattle.CondensedStatType stat)
    {
        switch (stat)
        {
            case ShipBattle.CondensedStatType.Attack:
                return LanguageManager.Get("sbAttack");
            case ShipBattle.CondensedStatType.Evasion:
                return LanguageManager.Get("sbEvasion");
            case ShipBattle.CondensedStatType.Accuracy:
                return LanguageManager.Get("sbAccuracy");
        }

        return "UNKNOWN";
    }

    public ImageRef ImageRefForType(ShipBattle.CondensedStatType type)
    {
        switch (type)
        {
            case ShipBattle.CondensedStatType.Accuracy:
                return ACCURACY;
            case ShipBattle.CondensedStatType.Attack:
                return ATTACK;
            case ShipBattle.CondensedStatType.Evasion:
                return EVASION;
            // Condensed types other than the three mapped ones show the question icon.
            default:
                return UNKNOWN;
        }
    }
    
    /// <summary>
    /// This is the private overload for the full stat set; each StatType member has its own icon.
    /// </summary>
    private ImageRef ImageRefForType(StatType type)
    {
        switch (type)
        {
            case StatType.Accuracy:
                return ACCURACY;
            case StatType.Attack:
                return ATTACK;
            case StatType.AttacksPerSecond:
                return ATTACKS_PER_SECOND;
            case StatType.CritBonus:
                return CRIT_BONUS;
            case StatType.CritChance:
                return CRIT_CHANCE;
            case StatType.Evasion:
                return EVASION;
            case StatType.Hull:
                return HULL;
            case StatType.ShieldRegen:
                return SHIELD_REGEN;
            case StatType.Shields:
                return SHIELDS;
            default:
                return UNKNOWN;
        }
    }
}
