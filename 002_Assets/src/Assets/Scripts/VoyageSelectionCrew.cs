/*
 * Shows one crew slot of the voyage selection: Setup parents it, labels the slot and leaves it
 * empty; SetCrew then marks the crew pending, fills the card and plays or stops the matched-trait
 * effect.
 */
using UnityEngine;

public class VoyageSelectionCrew : MonoBehaviour
{
	public CrewCard crewCard;
	public VoyageCrewDisplay slotDisplay;
	public GameObject emptyGrp;
	public ParticleSystem matchTraitFX;

	public void Setup(Transform parentTransform, VoyageCrewSlot crewSlot)
	{
		transform.SetParent(parentTransform);
		transform.Reset();

		slotDisplay.slotTitleTxt.text = crewSlot.name;
		// With trait name X and a bonus of 25 the label reads "X +25".
		slotDisplay.matchedTraitTxt.text = string.Format("{0} +{1}", ConfigFromServer.Instance.NameForTrait(crewSlot.trait), ConfigFromServer.Instance.voyages_matched_crew_trait_bonus);
		slotDisplay.slotSkillSprite.ImageRef = new ImageRef(string.Format("icon_{0}", crewSlot.skill), "atlas_stt_icons_info");
		slotDisplay.bonusCanvasGrp.SetVisible(false);

		// After Setup the slot is always empty, whatever it held before.
		crewCard.crew = null;
		crewCard.gameObject.SetActive(false);
		emptyGrp.SetActive(true);
	}

	// the crew stays pending on the voyage until it is commissioned or the panel closes
	public void SetCrew(VoyageCrewSlot crewSlot, Crew crew)
	{
		crew.activeLocation.status = CrewActiveStatus.PendingOnVoyage;

		emptyGrp.SetActive(false);
		crewCard.gameObject.SetActive(true);
		crewCard.SetSkillModifier(VoyageSelectPanel.ModifiedSkillValue);
		crewCard.ShowSkillAtIndex(crewSlot.skill, 0);
		crewCard.crew = crew;

		slotDisplay.SetCrew(crewSlot, crew);
		if (crew.HasTrait(crewSlot.trait))
		{
			matchTraitFX.Play();
		}
		else
		{
			// Stopping covers a slot refilled with crew that lacks the trait.
			matchTraitFX.Stop();
		}
	}
}
