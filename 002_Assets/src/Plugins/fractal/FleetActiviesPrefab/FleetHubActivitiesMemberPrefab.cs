/*
 * Fills one row of a fleet activity contribution list with the given rank and the contributor's
 * display name and points.
 */
using TMPro;
using UnityEngine;

public class FleetHubActivitiesMemberPrefab : MonoBehaviour
{
    public TextMeshProUGUI rankTxt;
    public TextMeshProUGUI nameTxt;
    public TextMeshProUGUI pointsTxt;

    private FleetActivitiesModule _parentModule;

    public void Set(int rank, FleetActivityContribution contribution)
    {
        rankTxt.text = rank.ToString();
        nameTxt.text = contribution.displayName;
        pointsTxt.text = contribution.points.ToString();
    }
}
