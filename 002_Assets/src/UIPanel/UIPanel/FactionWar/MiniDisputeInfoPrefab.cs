/*
 * Shows one faction's name and icon. The name label is always filled but is hidden unless showName
 * is true, and the icon is set only when an image is wired.
 */
using TMPro;
using UnityEngine;

public class MiniDisputeInfoPrefab : MonoBehaviour
{
    public WebSprite factionImage;
    public TextMeshProUGUI factionNameTxt;

    public void Set( Dispute dispute, Dispute.FactionData factionData, float imgWidth = 80f, bool showName = true )
    {
        factionNameTxt.text = factionData.name;
        factionNameTxt.gameObject.SetActive(showName);
        if (factionImage != null)
        {
            factionImage.ImageRef = factionData.icon;
        }
    }
}
