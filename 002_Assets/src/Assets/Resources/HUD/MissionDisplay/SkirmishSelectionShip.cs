/*
 * Shows the ship picked for a skirmish, or an empty slot with a plus icon, along with hull,
 * shields and a bonus line that is highlighted when the ship earns extra hull. SetShip is the only
 * entry point. A null ship hides the stats, sprite and bonus effects and shows the plus icon; a
 * real ship reverses those and plays the selection animation.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SkirmishSelectionShip : MonoBehaviour
{
    public TextMeshProUGUI hullAmountTxt;
    public TextMeshProUGUI shieldAmountTxt;
    public TextMeshProUGUI bonusShipTxt;
    public Color matchedColor;
    public Color unmatchedColor;

    public ParticleSystem bonusShipFX;

    public Image hullIcon;
    public Image shieldIcon;
    public Animation shipSelectAnim;
    public Image bonusHullIcon;
    public GameObject plusIcon;

    public WebSprite shipSprite;

    public void SetShip(Ship ship, int hullBonus)
    {
        if (ship == null)
        {
            hullIcon.enabled = false;
            shieldIcon.enabled = false;
            bonusShipTxt.gameObject.SetActive(false);
            bonusShipFX.Stop();
            bonusShipFX.Clear();
            bonusShipTxt.color = unmatchedColor;
            hullAmountTxt.gameObject.SetActive(false);
            shieldAmountTxt.gameObject.SetActive(false);
            shipSelectAnim.Stop();
            shipSprite.gameObject.SetActive(false);

            plusIcon.SetActive(true);
        }
        else
        {
            hullIcon.enabled = true;
            shieldIcon.enabled = true;
            bonusShipTxt.gameObject.SetActive(true);
            shipSprite.gameObject.SetActive(true);
            shipSprite.ImageRef = ship.icon;

            plusIcon.SetActive(false);

            // Copies every channel of the matched or unmatched color, alpha included, so the bonus
            // hull icon takes that color in full.
            Color color = bonusHullIcon.color;

            // A bonus above zero uses the matched style and appends the amount, so a bonus of 3
            // reads as the localized label followed by " +3". Zero or a negative bonus shows the
            // label alone in the unmatched color with the effect stopped.
            if(hullBonus > 0)
            {
                bonusShipFX.Play();
                bonusShipTxt.color = matchedColor;
                color.a = matchedColor.a;
                color.b = matchedColor.b;
                color.g = matchedColor.g;
                color.r = matchedColor.r;
                bonusShipTxt.text = LanguageManager.Get("SkirmishShipBonus") + " +" + hullBonus;
            }
            else
            {
                bonusShipFX.Stop();
                bonusShipTxt.color = unmatchedColor;
                color.a = unmatchedColor.a;
                color.b = unmatchedColor.b;
                color.g = unmatchedColor.g;
                color.r = unmatchedColor.r;
                bonusShipTxt.text = LanguageManager.Get("SkirmishShipBonus");
            }

            bonusHullIcon.color = color;

            hullAmountTxt.gameObject.SetActive(true);
            shieldAmountTxt.gameObject.SetActive(true);
            hullAmountTxt.text = ship.hull.ToString();
            shieldAmountTxt.text = ship.shields.ToString();

            shipSelectAnim.Play();
        }
    }
}
