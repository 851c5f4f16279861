/*
 * Holds the scene references for showing a gauntlet contestant: two skill displays with borders,
 * crit chance, name, level, rarity, avatar, fatigue image and a crit animation, with no behavior
 * of its own.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GauntletContestantDisplay : MonoBehaviour {
    public SkillDisplay skillOne;
    public SkillDisplay skillTwo;

    public Image skillOneBorderImg;
    public Image skillTwoBorderImg;

    public TextMeshProUGUI critChanceTxt;
    public TextMeshProUGUI nameTxt;
    public TextMeshProUGUI levelTxt;
    public RarityDisplay rarityDisplay;

    public WebSprite crewAvatar;

    public Image fatigueImg;

    public Animation critAnim;
}
