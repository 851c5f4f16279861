/*
 * Shows a friend's dispute row: Set toggles the completed group and, when the row is not
 * completed, fills factionRoot with three new faction item instances.
 */
using UnityEngine;
using UnityEngine.UI;

public class DisputeFriendItem : MonoBehaviour
{
    public Image avatarImg;
    public TMPro.TextMeshProUGUI nameTxt;
    public RectTransform factionRoot;
    public DisputeFactionItem factionPrefab;

    public GameObject completedGroup;
    public Image completedFactionImg;
    public TMPro.TextMeshProUGUI completedFactionTxt;

    public void Set(bool isCompleted)
    {
        completedGroup.SetActive(isCompleted);
        completedFactionTxt.text = string.Format("Resolved with {0}", "FACTION_NAME");

        if (!isCompleted)
        {
            for (int i = 0; i < 3; i++)
            {
                DisputeFactionItem item = Instantiate(factionPrefab);
                // Each instance is reparented under the root, and its scale is reset to one so it
                // keeps its size there.
                item.transform.SetParent(factionRoot);
                item.transform.localScale = Vector3.one;
            }
        }
    }
}
