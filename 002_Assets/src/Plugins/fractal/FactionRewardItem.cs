/*
 * Holds references for one faction reward row: reward item, title, claim button, and the claim and
 * locked groups. Start and Update do nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class FactionRewardItem : MonoBehaviour
{
    public ItemDisplay rewardItem;
    public TextMeshProUGUI reuptationTitleText;
    public Button claimBtn;
    public GameObject claimBtnGroup;
    public GameObject lockclaimedGroup;

    public Faction _faction;

    private void Start()
    {

    }

    private void Update()
    {

    }
}
