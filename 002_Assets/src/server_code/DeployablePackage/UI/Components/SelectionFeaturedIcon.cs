/*
 * Marks a selection as featured. The circle shows when either flag is set, and the primary styling
 * wins when both are set.
 */
using UnityEngine;
using UnityEngine.UI;

public class SelectionFeaturedIcon : MonoBehaviour
{
    public Color primaryHighlightColor;
    public Color primaryBackgroundColor;

    public Color secondaryHighlightColor;
    public Color secondaryBackgroundColor;
    public Material secondaryMaterialColor;

    public Image circleImg;
    public Image starImg;

    public void Set(bool isPrimary = false, bool isSecondary = false)
    {
        circleImg.gameObject.SetActive(isPrimary || isSecondary);

        // With neither flag set the circle is hidden and the previous colours and material stay as
        // they were. The circle image must carry an Outline component.
        if (isPrimary)
        {
            circleImg.color = primaryBackgroundColor;
            circleImg.GetComponent<Outline>().effectColor = primaryHighlightColor;
            starImg.material = null;
        }
        else if (isSecondary)
        {
            circleImg.color = secondaryBackgroundColor;
            circleImg.GetComponent<Outline>().effectColor = secondaryHighlightColor;
            starImg.material = secondaryMaterialColor;
        }
    }
}
