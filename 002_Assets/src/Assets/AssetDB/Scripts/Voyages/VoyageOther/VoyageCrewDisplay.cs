/*
 * Fills one voyage crew slot row: the slot name, a trait bonus line shown only when the crew has
 * the slot's trait, and the slot's skill icon.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
public class VoyageCrewDisplay : MonoBehaviour
{
    public TextMeshProUGUI slotTitleTxt;
    public TextMeshProUGUI matchedTraitTxt;
    public TextMeshProUGUI AntimatterBonusTxt;
    public WebSprite slotSkillSprite;
    public CanvasGroup bonusCanvasGrp;

    public void SetCrew(VoyageCrewSlot crewSlot, Crew crew)
    {
        slotTitleTxt.text = crewSlot.name;
        if (crew.HasTrait(crewSlot.trait))
        {
            matchedTraitTxt.text =  string.Format("{0} +{1}",ConfigFromServer.Instance.NameForTrait(crewSlot.trait), ConfigFromServer.Instance.voyages_matched_crew_trait_bonus);
            bonusCanvasGrp.SetVisible(true);
        }
        else
        {
            matchedTraitTxt.text = string.Empty;
            bonusCanvasGrp.SetVisible(false);
        }
        // The icon name is built from the skill, e.g. command_skill gives icon_command_skill in
        // the named atlas.
        slotSkillSprite.ImageRef = new ImageRef(string.Format("icon_{0}", crewSlot.skill), "atlas_stt_icons_info");
    }
}
