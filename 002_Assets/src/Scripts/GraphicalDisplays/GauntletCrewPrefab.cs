/*
 * Draws one crew member in a gauntlet contest list and wires its buttons. SetData builds a
 * display-only UnownedCrew from the crew's avatar for the crew card, shows crit chance and one to
 * three skill ranges, and toggles the fatigue, disabled and timer objects from the crew's debuff
 * and disabled state. Both the card and the revive button first select this crew through index on
 * the active gauntlet's contest data, then call back into the parent ContestPanel.
 * UpdateRefreshTimer is a coroutine the owner starts to refresh the countdown text each second.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GauntletCrewPrefab : MonoBehaviour {

    public CrewCard crewCard;
    public TextMeshProUGUI critChance;
    public SkillDisplay skillOne;
    public SkillDisplay skillTwo;
    public SkillDisplay skillThree;
    public GameObject fatigueObject;
    public GameObject disableObject;
    public GameObject disableIconObject;
    public GameObject lockedObject;
    public GameObject timerBox;
    public Button disableButton;
    public GameObject selected;
    public GameObject unselected;
    public GameObject featuredIcon;
    public GameObject[] featuredSkillImg;
    public TextMeshProUGUI[] traits;
    public Image borderImg;
    public Image barImg;
    public BuyButton reviveBtn;

    /// <summary>
    /// Position of this crew in the contest's crew list; the owner must set it before any click,
    /// since every handler passes it to ChooseCrew.
    /// </summary>
    public int index;
    public Animation selectAnim;

    public ContestPanel parent;

    public TextMeshProUGUI timerTxt;
    public TextMeshProUGUI timerInfoTxt;
    public TextMeshProUGUI fatigueTxt;

    public void SetData(ContestCrew crew) {
        Gauntlet myGauntlet = Account.Instance.character.ActiveGauntlet();

        //Can't rely on CrewCardData, because crew bonus is hardcoded for display purposes, which is wrong.
        CrewAvatar crewAvatar = crew.GetAvatar();
        // An id of -1, level 100, rarity equal to max rarity and four equipment flags of 1 make
        // the card show the crew at its full form.
        UnownedCrew data = new UnownedCrew();
        data.id = -1;
        data.symbol = crewAvatar.symbol;
        data.shortName = crewAvatar.shortName;
        data.name = crewAvatar.name;
        data.icon = crewAvatar.icon;
        data.portrait = crewAvatar.portrait;
        data.full_body = crewAvatar.fullBody;
        data.maxRarity = crewAvatar.maxRarity;
        data.rarity = data.maxRarity;
        data.level = 100;
        data.equipment = new int[4] { 1, 1, 1, 1 };

        crewCard.crew = data;

        //There can be only 3 skills
        skillTwo.gameObject.SetActive(true);
        skillThree.gameObject.SetActive(true);

        critChance.text = crew.critChance.ToString() + "%";
        // crew.skills must hold at least one entry, because the first one is read before the
        // length is checked.
        skillOne.MinProficiency = crew.skills[0].min;
        skillOne.MaxProficiency = crew.skills[0].max;
        skillOne.Set(crew.skills[0].skill);
        if (crew.skills.Length == 2) {
            skillTwo.MinProficiency = crew.skills[1].min;
            skillTwo.MaxProficiency = crew.skills[1].max;
            skillTwo.Set(crew.skills[1].skill);
            skillThree.gameObject.SetActive(false);
        }
        else if (crew.skills.Length == 3) {
            skillTwo.MinProficiency = crew.skills[1].min;
            skillTwo.MaxProficiency = crew.skills[1].max;
            skillTwo.Set(crew.skills[1].skill);
            skillThree.MinProficiency = crew.skills[2].min;
            skillThree.MaxProficiency = crew.skills[2].max;
            skillThree.Set(crew.skills[2].skill);
        }
        else {
            // Reached for exactly one skill, and also for more than three, which then show only
            // the first.
            skillTwo.gameObject.SetActive(false);
            skillThree.gameObject.SetActive(false);
        }

        // Any nonzero debuff counts as fatigue.
        fatigueObject.SetActive(!(crew.debuff == 0));
        disableObject.SetActive(crew.disabled);
        disableIconObject.SetActive(crew.disabled);
        disableButton.gameObject.SetActive(crew.disabled);
        timerBox.SetActive(crew.disabled);
        crewCard.button.interactable = !crew.disabled;

        crewCard.button.onClick.AddListener(() => {
            Account.Instance.character.ActiveGauntlet().contestData.ChooseCrew(index);
            parent.PopulatePlayerDisplay();
        });

        // With neither disable nor debuff, timerInfoTxt keeps whatever text it had before.
        if (crew.disabled) {
            timerInfoTxt.text = LanguageManager.Get("GauntletReviveIn");
        }
        else if (crew.debuff != 0) {
            timerInfoTxt.text = LanguageManager.Get("GauntletHealIn");
        }
        reviveBtn.Set(LanguageManager.Get("GauntletReviveNow"), myGauntlet.reviveCost);

        // Clearing before adding keeps repeated SetData calls from stacking handlers on these two
        // buttons.
        disableButton.onClick.RemoveAllListeners();
        disableButton.onClick.AddListener(() => { ToggleDisableDisplay(); });

        reviveBtn.button.onClick.RemoveAllListeners();
        reviveBtn.button.onClick.AddListener(() => {
            // The crew is selected before Revive so the parent acts on this one.
            Account.Instance.character.ActiveGauntlet().contestData.ChooseCrew(index);
            parent.Revive();
        });
    }

    public void ToggleDisableDisplay() {
        disableObject.SetActive(!disableObject.activeInHierarchy);
        timerBox.SetActive(!timerBox.gameObject.activeInHierarchy);
    }

    public IEnumerator UpdateRefreshTimer() {
        while (true) {
            // Waits before the first update, so the text lags up to a second after the coroutine
            // starts. The loop never exits on its own, and ticks with no active gauntlet leave the
            // text unchanged.
            yield return Yielders.Seconds(1.0f);

            Gauntlet g = Account.Instance.character.ActiveGauntlet();
            if (g != null) {
                string time = g.secondsToCrewRefresh.FormatSecondsFromNow();
                timerTxt.text = time;
            }
        }
    }
}
