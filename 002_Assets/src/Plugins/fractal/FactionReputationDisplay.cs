/*
 * Shows one faction's standing: name, icon, current reputation bucket, the range of buckets,
 * progress toward the next bucket and a button to travel to the faction's home place. Set stores
 * the faction and reads bucket data from the server config. OnTravel, wired in Start, uses that
 * stored faction, so Set must run before the button is pressed. Every widget except
 * reputationLabel is skipped when unassigned.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class FactionReputationDisplay : MonoBehaviour
{
    public WebSprite factionImage;
    public TextMeshProUGUI factionNameTxt;
    public Slider reputationSlider;
    public TextMeshProUGUI reputationLabel;
    public TextMeshProUGUI minText;
    public TextMeshProUGUI maxText;
    public Button travelButton;
    public TextMeshProUGUI currentpercentageText;
    public TextMeshProUGUI nextFactionLevel;
    public ItemDisplay nextFactionRewardItem;

    private Faction _faction;

    private void Start()
    {
        if (travelButton != null)
        {
            travelButton.onClick.AddListener(OnTravel);
        }
    }

    public void Set(Faction faction, bool showMinMax = true)
    {
        _faction = faction;
        var factionConfig = ConfigFromServer.Instance.factionConfig;

        if (reputationSlider != null)
        {
            // Seeded with the raw reputation, then replaced below by the progress percentage when
            // currentpercentageText is assigned.
            reputationSlider.value = faction.reputation;
        }

        if (factionImage != null)
        {
            factionImage.ImageRef = faction.reputation_icon;
        }

        ConfigFromServer.FactionConfig.ReputationBucket bucket = factionConfig.FindReputationBucket(faction.reputation);

        if (factionNameTxt != null)
        {
            factionNameTxt.text = faction.name;
        }
        // reputationLabel has no null check, so it must be assigned; a reputation that matches no
        // bucket shows "Unknown".
        reputationLabel.text = bucket != null ? bucket.name : "Unknown";

        if (minText != null && maxText != null)
        {
            if (showMinMax)
            {
                // The first and last configured buckets label the ends of the range, so the config
                // must hold at least one bucket.
                minText.text = factionConfig.reputationBuckets[0].name;
                maxText.text = factionConfig.reputationBuckets[factionConfig.reputationBuckets.Count - 1].name;
            }
            else
            {
                minText.text = string.Empty;
                maxText.text = string.Empty;
            }
        }

        NavMap.Place place = _faction.FindHomePlace();
        if (travelButton != null)
        {
            // Travel is allowed only when the faction has a home place and the character is not
            // already there, compared by place symbol.
            travelButton.interactable = place != null && place.symbol != Account.Instance.character.location.place;
        }

        if (currentpercentageText !=  null)
        {
            float percentage = factionConfig.PercentageTowardNextReputationBucket(faction.reputation);
            // Convert.ToString on a float follows the current culture, so 42.5 becomes "42.5%" or
            // "42,5%".
            currentpercentageText.text = Convert.ToString(percentage) + '%';

            if (reputationSlider != null)
            {
                reputationSlider.value = percentage;
            }
        }

        if (nextFactionLevel !=  null)
        {
            ConfigFromServer.FactionConfig.ReputationBucket nextBucket = factionConfig.FindNextReputationBucket(faction.reputation);

            if (nextBucket != null)
            {
                nextFactionLevel.gameObject.SetActive(true);
                nextFactionLevel.text = nextBucket.name;
            }
            else
            {
                nextFactionLevel.gameObject.SetActive(false);
            }
        }
    }

    public void OnTravel()
    {
        UIMgr.Instance.ClosePanel<ItemInfoPopup>();
        NavMap.Place place = _faction.FindHomePlace();
        // The three panels are closed only when the travel confirmation reports success; a
        // cancelled travel leaves them open.
        TravelConfirmationPopup.Build().Destination(place).OnComplete((success) => {
            if (success)
            {
                UIMgr.Instance.ClosePanel<CharacterPanel>();
                UIMgr.Instance.ClosePanel<ShuttleBayPanel>();
                UIMgr.Instance.ClosePanel<DisputePanel>();
            }
        }).Show();
    }
}
