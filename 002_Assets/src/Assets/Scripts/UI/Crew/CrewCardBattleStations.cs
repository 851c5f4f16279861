/*
 * Shows the battle-stations bonus on the crew card on this same object. The effects start hidden
 * and are toggled by ShowBonus, and SetBonus sets the skill indicator.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

[RequireComponent(typeof(CrewCard))]
public class CrewCardBattleStations : MonoBehaviour {
    public SkillDisplay bonusIndicator;
    public GameObject bonusEffects;
	private CrewCard _card;

	// Use this for initialization
	void Awake () {
	    _card = GetComponent<CrewCard>();
        bonusEffects.SetActive(false);
	}
	
    public void ShowBonus(bool shouldShow) {
        bonusEffects.SetActive(shouldShow);
    }

    public void SetBonus(Skill skill) {
        if (bonusIndicator == null) {
            return;
        }
        Crew crew = _card.crew;
        // The indicator shows only when the card holds a crew that has both a ship bonus and this
        // skill; in every other case it is hidden.
        bool isBonusCrew = crew != null && crew.HasShipBonus() && crew.HasSkill(skill);
        bonusIndicator.gameObject.SetActive(isBonusCrew);
        if (isBonusCrew) {
            bonusIndicator.Set(skill);
        }       
    }
}
