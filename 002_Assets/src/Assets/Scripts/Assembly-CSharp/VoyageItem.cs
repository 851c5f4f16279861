/*
 * Shows one narrative event as a styled line in a virtual list. Set maps the event's encounter
 * type to a LineItemType and asks VoyageDetailsPanel whether it should type out. Primary lines go
 * through SetItemText and the rest through SetSecondaryItemText. Both store the type and skill
 * check before SetStyle reads them to pick colors and the one visible icon.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VirtualList;


public class VoyageItem : MonoBehaviour, IViewFor<NarrativeEvent>
{
    public TextMeshProUGUI narrativeText;
    public TextMeshProUGUI timestampText;
    public Image indentImg;

    public GameObject alertObj;
    public GameObject passObj;
    public GameObject failObj;
    public GameObject rewardObj;
    public GameObject dilemmaObj;

    /// <summary>
    /// Read by SetStyle and IsText, so both must be assigned before either is called.
    /// </summary>
    private LineItemType lineItemType;
    private SkillCheck skillCheck;

    public enum LineItemType
    {
        FlavorText,
        HazardText,
        RewardText,
        DilemmaText,
        DamageBanner,
        RewardBanner
    }

    public void Set(NarrativeEvent narrativeEvent)
    {
        var type = VoyageDetailsPanel.LineItemTypeFromEncounterType(narrativeEvent.encounterType);
        if (VoyageDetailsPanel.ShouldType(narrativeEvent))
        {
            SetItemText(type, narrativeEvent.EventTime(), narrativeEvent.text, narrativeEvent.skillCheck);
        }
        else
        {
            SetSecondaryItemText(type, narrativeEvent.EventTime(), narrativeEvent.text, narrativeEvent.skillCheck);
        }
    }

    public void SetItemText(LineItemType lineItemType, string timestampText, string narrativeText, SkillCheck skillCheck = null)
    {
        this.lineItemType = lineItemType;
        this.timestampText.text = timestampText;
        this.skillCheck = skillCheck;
        SetStyle(true);
        var tmp = this.narrativeText.gameObject.GetComponent<TMProTypewriter>();
        // Only flavor and reward text animate letter by letter; hazard, dilemma and banner lines
        // appear at once.
        if (IsText())
        {
            tmp.PlayText(narrativeText);
        }
        else
        {
            tmp.UpdateText(narrativeText);
        }

        // The static marker is cleared only on the primary path; secondary lines leave it as it
        // is.
        VoyageDetailsPanel.NarrativeEventToType = null;
    }

    public void SetSecondaryItemText(LineItemType lineItemType, string timestampText, string narrativeText, SkillCheck skillCheck)
    {
        this.lineItemType = lineItemType;
        this.timestampText.text = timestampText;
        var tmp = this.narrativeText.gameObject.GetComponent<TMProTypewriter>();
        tmp.UpdateText(narrativeText);
        this.skillCheck = skillCheck;
        // Called after skillCheck is stored, because a damage banner's color and icon depend on
        // it.
        SetStyle(false);
    }

    public void SetStyle(bool isPrimary)
    {
        // The indent bar is hidden for flavor and reward text, so the indent color set below has
        // no visible effect for them.
        indentImg.gameObject.SetActive((lineItemType != LineItemType.FlavorText && lineItemType != LineItemType.RewardText));

        // Set main text settings
        if (isPrimary)
        {
            Debug.Log(lineItemType.ToString());
            this.narrativeText.fontSize = 43;
            this.narrativeText.color = UIConfig.UIColor.White;
        }
        else
        {
            this.narrativeText.fontSize = 43;
            this.narrativeText.color = UIConfig.UIColor.HighlightBlue;
        }

        var color = indentImg.color;

        // All icons are switched off first, so an item that is set again keeps no icon from its
        // previous event.
        alertObj.SetActive(false);
        passObj.SetActive(false);
        failObj.SetActive(false);
        rewardObj.SetActive(false);
        dilemmaObj.SetActive(false);
        // Set line type specific ting
        if (lineItemType == LineItemType.HazardText)
        {
            color = UIConfig.UIColor.DefaultBlue;
            alertObj.SetActive(true);
        }
        else if (lineItemType == LineItemType.DamageBanner)
        {
            this.narrativeText.color = UIConfig.UIColor.RedIncomplete;
            color = UIConfig.UIColor.RedIncomplete;
            // With a null skill check the banner stays red and shows neither the pass icon nor the
            // fail icon.
            if (skillCheck != null && skillCheck.passed)
            {
                this.narrativeText.color = UIConfig.UIColor.GreenComplete;
                color = UIConfig.UIColor.GreenComplete;
                passObj.SetActive(true);
            }
            else if (skillCheck != null && !skillCheck.passed)
            {
                failObj.SetActive(true);
            }
        }
        else if (lineItemType == LineItemType.RewardBanner)
        {
            this.narrativeText.color = UIConfig.UIColor.HighlightYellow;
            color = UIConfig.UIColor.HighlightYellow;
            rewardObj.SetActive(true);
        }
        else if (lineItemType == LineItemType.DilemmaText)
        {
            color = UIConfig.UIColor.DefaultBlue;
            dilemmaObj.SetActive(true);
        }
        else if (lineItemType == LineItemType.FlavorText)
        {
            color = UIConfig.UIColor.DefaultBlue;
        }
        // Every type ends with a half-transparent indent. RewardText has no branch, so it keeps
        // the image's current color at alpha 0.5.
        color.a = 0.5f;
        indentImg.color = color;
    }


    private bool IsText()
    {
        return lineItemType == LineItemType.FlavorText || lineItemType == LineItemType.RewardText;
    }
}
