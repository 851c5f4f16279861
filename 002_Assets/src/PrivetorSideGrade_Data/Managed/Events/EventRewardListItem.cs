/*
 * Holds inspector references for a reward list row, with rank colors and reward display, and has
 * no behavior.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EventRewardListItem : MonoBehaviour
{
    public TextMeshProUGUI rewardRankTxt;
    public GameObject moreObject;
    public GameObject displayRoot;
    public ItemDisplay smallRewards;
    public Image titleBg;

    public Color[] rankColor;

    void Start()
    {

    }

    void Update()
    {

    }
}
