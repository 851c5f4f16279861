/*
 * One summary row: a stat label with either a plain amount or a passed/total count.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class VoyageSummaryItem : MonoBehaviour
{
    public TextMeshProUGUI numberTxt;
    public TextMeshProUGUI statTxt;
    public Image statImg;

    public void Set(string stat, int amount)
    {
        numberTxt.text = amount.ToString();
        statTxt.text = stat;
    }

    public void SetSkillCheck(string stat, int count, int passed)
    {
        // For example, passed 3 of count 5 shows 3/5.
        numberTxt.text = string.Format("{0}/{1}",passed, count);
        statTxt.text = stat;
    }
}
