/*
 * Totals a Rewards bundle into three labels: non-premium currency, item quantities and crew XP.
 * The drawer's visibility is applied once at Start.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using TMPro;

public class RewardsTally : MonoBehaviour
{
   
    public GameObject tallyDrawer;
    public CanvasGroup drawerGroup;

    public Image currencyIcon;
    public TextMeshProUGUI currencyTotal;
    public TextMeshProUGUI expTotal;
    public TextMeshProUGUI rewardTotal;

    bool showDrawer = true;

    void Start()
    {
        drawerGroup.SetVisible(showDrawer);
    }


    public void SetRewards(Rewards rewards)
    {
        int currencyTotalInt = 0; // NonPremium
        int rewardTotalInt = 0;
        int expTotalInt = 0;

        for (int i = 0; i < rewards.loot.Count; ++i)
        {
            Reward reward = rewards.loot[i];

            // Only currency and item loot count here; every other reward type is ignored.
            switch (reward.type)
            {
                case Reward.Type.currency:
                    currencyTotalInt += reward.GetCurrencyValue(Currency.Nonpremium);
                    break;

                case Reward.Type.item:
                    rewardTotalInt += reward.quantity;
                    break;
            }
        }

        currencyTotal.text = currencyTotalInt.ToString();
        rewardTotal.text = rewardTotalInt.ToString();

        for (int i = 0; i < rewards.crew_xp.Count; ++i)
        {
            expTotalInt += rewards.crew_xp[i].xp;
        }
        expTotal.text = expTotalInt.ToString();
    }
    /// <summary>
    /// Zeroes the three totals without touching the drawer.
    /// </summary>
    public void Reset()
    {
        currencyTotal.text = "0";
        rewardTotal.text = "0";
        expTotal.text = "0";
    }

}
