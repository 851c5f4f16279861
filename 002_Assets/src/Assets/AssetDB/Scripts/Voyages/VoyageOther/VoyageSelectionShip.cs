/*
 * Shows a candidate ship in voyage setup: Setup parents it and blanks its labels, then SetShip
 * writes the voyage's required ship trait with its bonus, colours it and plays particles depending
 * on whether the ship has that trait, fills the antimatter count and plays the selection
 * animation.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
public class VoyageSelectionShip : MonoBehaviour
{
    public GenericListLeftRightFlipper flipper;
    public TextMeshProUGUI antimatterTxt;
    public TextMeshProUGUI traitTxt;
    public Color matchedColor;
    public Color unmatchedColor;
    public ParticleSystem matchTraitFX;
    public Image traitBgImg;
    public Image antimatterImg;
    public Animation shipSelectAnim;

    public void Setup(Transform parentTransform)
    {
        transform.SetParent(parentTransform);
        transform.Reset();
        antimatterImg.enabled = false;
        antimatterTxt.text = string.Empty;
        traitTxt.text = string.Empty;
        traitBgImg.enabled = false;
    }
    public void SetShip(Ship ship)
    {
        VoyageDescription sv = VoyageService.Instance.GetVoyageDescription();
        // The trait text is always written; only its colour and the effect say whether this ship
        // matches.
        traitTxt.text = string.Format("{0} +{1}", ConfigFromServer.Instance.NameForShipTrait(sv.shipTrait), ConfigFromServer.Instance.voyages_matched_ship_trait_bonus);
        if (ship.HasTrait(sv.shipTrait))
        {
            matchTraitFX.Play();
            traitTxt.color = matchedColor;
        }
        else
        {
            matchTraitFX.Stop();
            matchTraitFX.Clear();
            traitTxt.color = unmatchedColor;
        }
        antimatterTxt.text = ship.antimatter.ToString();

        shipSelectAnim.Play();
    }
}
