/*
 * Draws the gauntlet info screen from the character's active gauntlet, and does nothing when there
 * is none. An unavailable gauntlet shows its unavailable messages and hides the chance-to-win
 * section; otherwise each loot box button opens the parent panel's reward preview. Box images and
 * the jackpot crew are then set in both cases. Draw adds click listeners on each call, so Cleanup
 * has to run between draws to remove them.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GauntletInfoState : MonoBehaviour {
    public ItemDisplay[] lootBoxes; //3 boxes
    public GauntletPanel parentPanel;

    public WebSprite fakeCrew1;
    public WebSprite fakeCrew2;
    public WebSprite jackpotFullBody;
    public ItemDisplay jackpotDisplay;

    public TextMeshProUGUI jackpotNameTxt;
    public RectTransform chanceToWin;

    public TextMeshProUGUI unavailGauntletTxt;
    public TextMeshProUGUI unavailGauntletDescTxt;
    public void Draw() {
        Gauntlet gauntlet = Account.Instance.character.ActiveGauntlet();
        if (gauntlet == null) return;
        if (gauntlet.state == GauntletState.UNAVAILABLE) {
            chanceToWin.gameObject.SetActive(false);
            if (unavailGauntletTxt != null) {
                unavailGauntletTxt.text = gauntlet.unavailableMsg;
            }
            if (unavailGauntletDescTxt != null) {
                unavailGauntletDescTxt.text = gauntlet.unavailableDescMsg;
            }
        } else {
            chanceToWin.gameObject.SetActive(true);
            for (int i = 0; i < lootBoxes.Length; i++) {
                lootBoxes[i].btn.onClick.AddListener(() => { parentPanel.ShowRewardPreview(); });
            }
        }

        //Setting reward boxes
        for (int i = 1; i < lootBoxes.Length; i++) {
            // Box 0 gets the loot chest image set just below; the others get numbered images one
            // above their index, so box 1 uses gauntlet_box_02 and box 2 uses gauntlet_box_03.
            lootBoxes[i].imgReward.ImageRef = new ImageRef("gauntlet/gauntlet_box_0" + (i + 1).ToString());
        }
        lootBoxes[0].imgReward.ImageRef = new ImageRef("items/equipment/loot_chest_01");

        //Setting jackpot
        fakeCrew1.ImageRef = new ImageRef("/crew_icons/cm_spock_icon");
        fakeCrew2.ImageRef = new ImageRef("/crew_icons/cm_kirktosyellow_icon");
        // The jackpot section is hidden again when no jackpot avatar is present, even for an
        // available gauntlet.
        CrewAvatar jackpot = gauntlet.GetJackPotAvatar();
        if (jackpot == null) {
            chanceToWin.gameObject.SetActive(false); // don't display jackpot if data isn't sent from server
        } else {
            jackpotDisplay.SetRarity(1, 5);
            jackpotDisplay.imgReward.ImageRef = jackpot.icon;
            jackpotFullBody.ImageRef = jackpot.fullBody;
            jackpotNameTxt.text = jackpot.name;
        }
    }

    public void Cleanup() {
        // Removes every listener on each box button, including any added outside Draw.
        for (int i = 0; i < lootBoxes.Length; i++) {
            lootBoxes[i].btn.onClick.RemoveAllListeners();
        }
    }
}
