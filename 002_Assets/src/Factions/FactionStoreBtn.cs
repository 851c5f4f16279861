/*
 * Shows a faction shop button while the player's current location belongs to a faction with a shop
 * layout, and opens that store on click. Setup wires the click handler and the character's
 * LocationChanged and DestinationChanged events; CleanUp removes the event handlers, so the two
 * are called as a pair. The button is hidden as soon as a destination is set, and is checked again
 * on location changes or through OnDestinationReached.
 */
using UnityEngine;
using UnityEngine.UI;

public class FactionStoreBtn : MonoBehaviour
{
    public Button factionShopBtn;
    public WebSprite factionShopIcon;
    public WebSprite factionRepIcon;
    public UIPulse factionShopHighlight;
    
    /// <summary>
    /// Each call adds another click listener, so Setup should run once per button.
    /// </summary>
    public void Setup() 
    {
        EnableFactionShopHighlight(false);
        
        // disable faction shop button if player is below the level requirement
        FeatureUnlockDisplay unlockDisplay = null;
        unlockDisplay = factionShopBtn.GetComponentInChildren<FeatureUnlockDisplay>();
        if(unlockDisplay != null)
        {
            unlockDisplay.SetFeatureUnlock("gf_factionshops");
        }   // ends check for level unlock

        // The level is checked again on click against the "gf_factionshops" unlock level; below
        // it, an error appears with that level inserted into the localized body text.
        factionShopBtn.onClick.AddListener(() =>
        {
            EnableFactionShopHighlight(false);
            int level = ConfigFromServer.Instance.featuresUnlockConfig.GetUnlockLevelForFeature("gf_factionshops");
            if (Account.Instance.character.level >= level)
            {
                OpenFactionShop();
            }
            else
            {
                string title = LanguageManager.instance.GetValue("InsufficientCaptainLevel");
                string body = LanguageManager.instance.GetValue("FactionShopsOpenErrorText");
                string levelString = string.Format(body, level);
                ErrorPanel.DoStandardError(title, levelString, null, null);
            }
        });
        
        UpdateFactionShopButton();
        Character character = Account.Instance.character;
        character.LocationChanged += UpdateFactionShopButton;
        character.DestinationChanged += OnTravelBegin;
    }

    public void CleanUp() 
    {
        Character character = Account.Instance.character;
        character.LocationChanged -= UpdateFactionShopButton;
        character.DestinationChanged -= OnTravelBegin;
    }

    void OnTravelBegin() 
    {
        factionShopBtn.gameObject.SetActive(false);
    }

    public void OnDestinationReached()
    {
        UpdateFactionShopButton();
    }

    public void EnableFactionShopHighlight(bool enabled)
    {
        if (enabled)
        {
            factionShopHighlight.gameObject.SetActive(true);
            factionShopHighlight.StartPulse();
        }
        else
        {
            factionShopHighlight.gameObject.SetActive(false);
            factionShopHighlight.StopPulse(true);
        }
    }

    void UpdateFactionShopButton() 
    {
        Faction newFaction = Account.Instance.character.GetFactionForCurrentLocation();
        // Hidden when the location has no faction or that faction has no shop layout.
        factionShopBtn.gameObject.SetActive(newFaction != null && newFaction.shop_layout != null);
        
        if(factionShopIcon != null && newFaction != null)
        {
            factionRepIcon.ImageRef = newFaction.representative_icon;
            factionShopIcon.ImageRef = newFaction.icon;
        }
    }

    void OpenFactionShop()
    {
        Faction newFaction = Account.Instance.character.GetFactionForCurrentLocation();
        // The faction is looked up again at click time, so the store that opens matches where the
        // player is now.
        if(newFaction != null && newFaction.shop_layout != null)
        {
            ConfigFromServer.Instance.platform.commerce.ReplaceStorefront("faction", newFaction.shop_layout);
            UIMgr.Instance.GotoPanel(typeof(FactionStorePanel));
        }
    }
}
