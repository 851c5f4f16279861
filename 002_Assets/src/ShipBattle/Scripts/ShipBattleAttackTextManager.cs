/*
 * Keeps a pool of damage texts and turns weapon hits into them. SetupDamageText must run first to
 * fill the pool under a parent. GenerateTextFromHit then takes pooled texts in turn: one for
 * shield damage, one for hull damage, or an evade label when both are zero. Critical hits use
 * highlight orange as both colours.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class ShipBattleAttackTextManager : MonoBehaviour {
	public  int                    DamageTextPoolSize;
	public  ShipBattleAttackText         textPrefab;
	private int                          attackListIndex;
	private List<ShipBattleAttackText>  attackList = new List<ShipBattleAttackText>();
	private StringBuilder                builder   = new StringBuilder(10);

	public Color hullStart;
	public Color hullEnd;

	public Color shieldStart;
	public Color shieldEnd;

	public Color evadeStart;
	public Color evadeEnd;

	public void Start() {
		// Only start colours are forced opaque; end colours keep the alpha set on the component.
		shieldStart.a = 1;
		hullStart.a = 1;
	}

	/// <summary>
	/// An existing pool is destroyed before the new one is built, so repeated setup does not keep
	/// the old objects.
	/// </summary>
	public void SetupDamageText(Transform parent) {
		if (attackList != null) {
			RemoveDamageText();
		}

		attackList = new List<ShipBattleAttackText>();
		attackListIndex = 0;
		for (int i = 0; i < DamageTextPoolSize; i++) {
			var txt = Instantiate(textPrefab);
			txt.name = "damage" + i;
			txt.transform.parent = parent;
			attackList.Add(txt);
		}
	}

	public void RemoveDamageText() {
		if (attackList == null) {
			return;
		}

		// Element 0 is removed Count times, which empties the list.
		for (int i = attackList.Count; i > 0; i--) {
			var txt = attackList[0];
			attackList.Remove(txt);
			Destroy(txt.gameObject);
		}

		// After this, ActivateText logs an error and returns null until setup runs again.
		attackList = null;
	}

    public void GenerateTextFromHit(TelveVia.WeaponHit hit, Vector3 pos) {
		if (hit == null) {
			return;
		}

		if (hit.shieldDamage > 0){
			var txt = ActivateText();
			if (txt != null) {
				var numberStr = BuildString(hit.shieldDamage, hit);
                if (!hit.critical){
                    txt.StartText(hit.shieldDamage, pos, numberStr, shieldStart, shieldEnd, 0.5f, 0);
                } else {
                    txt.StartText(hit.shieldDamage, pos, numberStr, UIConfig.UIColor.HighlightOrange, UIConfig.UIColor.HighlightOrange, 0.5f, 0);
                }
			}
		}
		if (hit.hullDamage > 0) {
			var txt = ActivateText();
			if (txt != null) {
				var numberStr = BuildString(hit.hullDamage, hit);
                if (!hit.critical){
                    txt.StartText(hit.hullDamage, pos, numberStr, hullStart, hullEnd, 0.5f, 0);
                } else {
                    txt.StartText(hit.hullDamage, pos, numberStr, UIConfig.UIColor.HighlightOrange, UIConfig.UIColor.HighlightOrange, 0.5f, 0f);
                }
			}
		}

		// A miss shows the localized evade text with its own colours and a longer 0.75 second
		// fade.
		if (hit.hullDamage == 0 && hit.shieldDamage == 0) {
			var txt = ActivateText();
			if (txt != null) {
				txt.StartText(0, pos, LanguageManager.Get("AttackTextEvade"), evadeStart, evadeEnd, 0.75f, 0f);
			}
		}
    }

	/// <summary>
	/// Critical hits keep the number. A zero damage returns the localized evade text unless that
	/// text is empty.
	/// </summary>
	private string BuildString(int damage, TelveVia.WeaponHit hit) {
		builder.Length = 0;
		builder.Append(damage);
		if (hit != null && hit.critical) {
		} else if (hit != null && damage == 0) {
			var evadeStr = LanguageManager.Get("AttackTextEvade");
			if (!string.IsNullOrEmpty(evadeStr)) {
				return evadeStr;
			}
		}

		return builder.ToString();
	}

	/// <summary>
	/// The index wraps to 0 past the end, so a pool of 3 hands out 0, 1, 2, 0 and on, reusing the
	/// oldest entry.
	/// </summary>
	public ShipBattleAttackText ActivateText() {
		if (attackList == null) {
			Debug.LogError("ShipBattleAttackText:ActivateText: null attackList");
			return null;
		}
		if (attackListIndex >= attackList.Count) {
			attackListIndex = 0;
		}

		var txt = attackList[attackListIndex];
		attackListIndex++;
		return txt;
	}
}
