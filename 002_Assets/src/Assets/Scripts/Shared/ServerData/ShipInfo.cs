/*
 * Describes a ship's base stats as read from JSON and turns them into display text. Serialize maps
 * each field to a snake_case key. The two stat-string methods build one rich-text line from
 * localized labels, and HasTrait checks both trait lists. The IStatBase part converts accuracy,
 * attack or evasion to condensed form through the server-supplied ship config, so
 * ConfigFromServer.Instance must be loaded before it is called.
 */
using System;
using System.Collections.Generic;
using static JsonSerializable;
using ShipBattle;


public class ShipInfo : IStatBase, ISerializable
{
	public string name;
	public int archetype_id;
	public string symbol;
	public ImageRef icon;
	public string flavor;
	public int shields;
	public int hull;
	public int attack;
	public int evasion;
	public int accuracy;
	public int critChance;
	public int critBonus;
	public float attacksPerSecond;
	public int shieldRegen;
	/// <summary>
	/// Both lists start empty, so HasTrait can run on an object that was never serialized.
	/// </summary>
	public List<string> traits = new  List<string>();
	public List<string> traits_hidden = new List<string>();
	public UnitAction[] actions;
	public int rarity;
	public int maxLevel;
	public int schematicCostForNextLevel;
	public int antimatter;
		
	public virtual void Serialize(IStreamSerializer s)
	{
		s.Serialize("name", ref name);
		s.Serialize("rarity", ref rarity);
		s.Serialize("archetype_id", ref archetype_id);
		s.Serialize("symbol", ref symbol);
		s.Serialize("icon", ref icon);
		s.Serialize("flavor", ref flavor);
		s.Serialize("shields", ref shields);
		s.Serialize("hull", ref hull);
		s.Serialize("attack", ref attack);
		s.Serialize("evasion", ref evasion);
		s.Serialize("accuracy", ref accuracy);
		s.Serialize("crit_chance", ref critChance);
		s.Serialize("crit_bonus", ref critBonus);
		s.Serialize("shield_regen", ref shieldRegen);
		s.Serialize("attacks_per_second", ref attacksPerSecond);
		s.Serialize("max_level", ref maxLevel);
		s.Serialize("schematic_gain_cost_next_level", ref schematicCostForNextLevel);
		s.SerializeArray("actions", ref actions);
		s.SerializeList("traits", ref traits);
		s.SerializeList("traits_hidden", ref traits_hidden);
		s.Serialize("antimatter", ref antimatter);
	}

	public string GetAdvancedStatString()
	{
		string text = string.Empty;
		
		// Each stat is a bold localized label and its value followed by a slash separator; the
		// last stat has none, so this string can end a longer line.
		text += "<b>" + LanguageManager.Get("sbAttackRaw") + ":</b> " + this.attack + "  /  ";
		text += "<b>" + LanguageManager.Get("sbAttacksPerSecond") + ":</b> " + this.attacksPerSecond + "  /  ";
		text += "<b>" + LanguageManager.Get("sbAccuracyRaw") + ":</b> " + this.accuracy + "  /  ";
		text += "<b>" + LanguageManager.Get("sbEvasionPower") + ":</b> " + this.evasion + "  /  ";
		text += "<b>" + LanguageManager.Get("sbShieldRegen") + ":</b> " + this.shieldRegen + "  /  ";
		text += "<b>" + LanguageManager.Get("sbCritChance") + ":</b> " + this.critChance + "  /  ";
		text += "<b>" + LanguageManager.Get("sbCritBonus") + ":</b> " + this.critBonus;
		
		return text;
	}
	
	public string GetFullStatString()
	{
		string text = string.Empty;
		
		// Shields and hull come first, each with its own separator, and then the seven advanced
		// stats follow, giving nine stats in one line.
		text += "<b>" + LanguageManager.Get("sbShields") + ":</b> " + this.shields + "  /  ";
		text += "<b>" + LanguageManager.Get("sbHull") + ":</b> " + this.hull + "  /  ";

		text += this.GetAdvancedStatString();
		
		return text;
	}

	public bool HasTrait(string trait)
	{
		// A trait counts as present if it is in either the visible or the hidden list.
		return traits.Contains(trait) || traits_hidden.Contains(trait);
	}

	
	///////////////////////////////////////////////////////////////////////////////
	// ShipBattle.IStatBase
	///////////////////////////////////////////////////////////////////////////////

	public int GetCondensed(CondensedStatType type)
	{
		int rawStat = 0;
		// Any type other than these three leaves rawStat at 0, and that 0 is still passed to
		// RawToCondensed.
		switch(type)
		{
		case CondensedStatType.Accuracy:
			rawStat = accuracy;
			break;
		case CondensedStatType.Attack:
			rawStat = attack;
			break;
		case CondensedStatType.Evasion:
			rawStat = evasion;
			break;
		}
		
		return ConfigFromServer.Instance.ship.RawToCondensed(rawStat);
	}
	
	public int CondensedWithBonus(CondensedStatType type, int bonus)
	{
		// The bonus is added after conversion, so it is in condensed units, not raw ones.
		return bonus + GetCondensed(type);
	}
}
