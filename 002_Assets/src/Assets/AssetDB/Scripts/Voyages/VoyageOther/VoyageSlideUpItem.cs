/*
 * Shows a randomly made-up voyage message: a currency reward in yellow with a reward sound, a
 * resource loss in red with a damage sound, or nothing, each about a third of the time.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class VoyageSlideUpItem : MonoBehaviour
{
    public TextMeshProUGUI messageTxt;
    public WebSprite messageSprite;
    public Image bgImage;
    public AudioClip rewardSound;
    public AudioClip dmgSound;
    public string[] currencies;
    string currentMessage;

    public void SetMessage()
    {
        // Integer Random.Range excludes its max: rand is 0 to 2, rewardVal 100 to 9999,
        // negativeVal 1 to 49.
        int rand = Random.Range(0, 3);
        int rewardVal = Random.Range(100, 10000);
        int negativeVal = Random.Range(1, 50);

        if (rand == 0)
        {
            bgImage.color = UIConfig.UIColor.HighlightYellow;
            messageTxt.color = UIConfig.UIColor.HighlightYellow;
            currentMessage = "Acquired " + rewardVal + " " + currencies.SelectRandom();
            UISoundMgr.PlayClip(rewardSound);
        }
        else if (rand == 1)
        {
            bgImage.color = UIConfig.UIColor.RedIncomplete;
            messageTxt.color = UIConfig.UIColor.RedIncomplete;
            currentMessage = "Lost " + negativeVal + " resources";
            UISoundMgr.PlayClip(dmgSound);
        }
        else
        {
            // On 2 the item is left as it was, neither shown nor hidden.
            return;
        }

        messageTxt.text = currentMessage;
        this.gameObject.SetActive(true);
    }

    public void TurnOffMessage()
    {
        this.gameObject.SetActive(false);
    }
}
