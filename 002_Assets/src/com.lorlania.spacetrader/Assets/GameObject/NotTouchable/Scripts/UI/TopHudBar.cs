/*
 * A top HUD strip that shows currency balances, with buttons that explain or open where each
 * currency is earned or bought. The show* flags decide which elements UpdateVisibility activates,
 * and it runs on enable and again in Open. Open shows the bar, subscribes to the account's money
 * and VIP-level events and attaches click handlers. Close hides the bar and calls Cleanup, which
 * undoes the subscriptions and removes the handlers. Open and Cleanup must alternate: a second
 * Open without Cleanup adds every handler and subscription again, so clicks and updates would run
 * twice.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TopHudBar : MonoBehaviour
{
    /*----UI Elements----*/	
    public TextMeshProUGUI creditsTxt;
    public TextMeshProUGUI meritsTxt;
    public TextMeshProUGUI dilithiumTxt;
    public TextMeshProUGUI honorTxt;
    public TextMeshProUGUI intelTxt;
    public TextMeshProUGUI shuttleTokenText;

    public StimPackTimer stimpackTimer;

    public Button creditsBtn;
    public Button meritsBtn;
    public Button dilithiumBtn;
    public Button stimpackBtn;
    public Button honorBtn;
    public Button shuttleTokenBtn;

    public EnergyBalanceButton energyBtn;
    public TicketBalanceButton ticketBtn;
    public TicketBalanceButton pvpBtn;
    public Button intelBtn;

    /// <summary>
    /// These are per-instance switches read by UpdateVisibility; a change at runtime takes effect
    /// only after UpdateVisibility is called again.
    /// </summary>
    public bool showPlayerInfo  =   true;
    public bool showCredits     =   true;
    public bool showMerits      =   true;
    public bool showDilithium   =   true;
    public bool showShuttleToken=   false;
    public bool showEnergy      =   false;
    public bool showTickets     =   false;
    public bool showPVP         =   false;
    public bool showStimPack    =   false;
    public bool showHonor       =   false;
    public bool showIntel       =   false;
	
    public CanvasGroup overlayGroup;
    public CanvasGroup mainGroup;

    public PlayerInfoContainer playerContainer;

    void OnEnable()
    {
        UpdateVisibility();
    }

    /// <summary>
    /// Each element is optional and skipped when unassigned. The shuttle token and honor buttons
    /// also need their environment feature flag, so their show flag alone can't make them visible.
    /// </summary>
    public void UpdateVisibility()
    {
        if (energyBtn != null)
            energyBtn.gameObject.SetActive(showEnergy);

        if (ticketBtn != null)
            ticketBtn.gameObject.SetActive(showTickets);

        if (pvpBtn != null)
            pvpBtn.gameObject.SetActive(showPVP);

        if (creditsBtn != null)
            creditsBtn.gameObject.SetActive(showCredits);

        if (meritsBtn != null)
            meritsBtn.gameObject.SetActive(showMerits);

        if (dilithiumBtn != null)
            dilithiumBtn.gameObject.SetActive(showDilithium);

        if (shuttleTokenBtn != null)
            shuttleTokenBtn.gameObject.SetActive(showShuttleToken && Account.Instance.environment.rentalShuttlesEnabled);

        // The stim pack timer is toggled through its own Show rather than through SetActive.
        if (stimpackTimer != null)
            stimpackTimer.Show(showStimPack);

        if (playerContainer != null)
            playerContainer.gameObject.SetActive(showPlayerInfo);

        if (honorBtn != null)
            honorBtn.gameObject.SetActive(showHonor && Account.Instance.environment.honorEnabled);
        
        if (intelBtn != null)
            intelBtn.gameObject.SetActive(showIntel);
    }

    public void Open(bool isInteractable = true)
    {
        mainGroup.SetVisible(true);
        // The overlay group is visible only when Open is called with isInteractable false.
        overlayGroup.SetVisible(!isInteractable);

        // This subscription is removed in Cleanup, so VIP level changes raise a notification only
        // while the bar is open.
        Account.Instance.OnVipLevelChange += OnVipLevelChange;

        if (energyBtn != null)
            energyBtn.UpdateEnergyUI();

        if (ticketBtn != null)
            ticketBtn.UpdateUI();

        if (pvpBtn != null)
            pvpBtn.UpdateUI();
		
        // Credits open the non-premium exchange directly. Merits, honor, shuttle tokens and intel
        // show an explanation popup instead; for merits and honor, its confirm button navigates to
        // another panel.
        if (creditsBtn != null)
            creditsBtn.onClick.AddListener(delegate { PurchasePopupPanel.OpenExchange(Currency.Nonpremium, string.Empty); });

        if (honorBtn != null)
        {
            honorBtn.onClick.AddListener(delegate { 
                ConfirmationPopupPanel.Build()
                    .TTitle("Honor")
				    .TMessage("HonorAcquisition")
				    .ConfirmText("Honor Hall")
                    .CancelText(LanguageManager.Get("Okay"))
                    .OnConfirm(delegate {
					    UIMgr.Instance.CloseLayer(UIMgr.LayerNames.Fullscreen);
					    UIMgr.Instance.CloseLayer(UIMgr.LayerNames.Store);
                        UIMgr.Instance.GotoPanel(typeof(HonorStorePanel));
				    })
				    .Show();
            });
        }

        if (meritsBtn != null)
        {
            meritsBtn.onClick.AddListener(delegate { 
                ConfirmationPopupPanel.Build()
                    .TTitle("PremiumEarnable")
                    .TMessage("MeritAcquisition")
                    .ConfirmText("Daily Missions")
                    .CancelText(LanguageManager.Get("Okay"))
                    .OnConfirm(OnMeritsNavigationConfirm)
                    .Show();
            });
        }

        if (shuttleTokenBtn != null)
        {
            shuttleTokenBtn.onClick.AddListener(delegate
            {
                ConfirmationPopupPanel.Build()
                    .TTitle("RentalShuttleTokens")
                    .TMessage("RentalShuttleTokensAcquisition")
                    .UseBigConfirm(true)
                    .Show();
            });
        }

        if (intelBtn != null)
        {
            intelBtn.onClick.AddListener(delegate
            {
                ConfirmationPopupPanel.Build()
                    .TTitle("Intel")
                    .TMessage("IntelAcquisition")
                    .UseBigConfirm(true)
                    .Show();
            });
        }

        if( dilithiumBtn != null )
        {
            dilithiumBtn.onClick.AddListener(delegate
            {
                // With real-money transactions enabled, the currency store opens; otherwise a
                // popup says dilithium is unavailable.
                if ( Account.Instance.RmtEnabled() )
                {
                    // make sure the HUD is visible at all
                    if ( !UIMgr.Instance.FindPanel<HUD>().Active )
                        UIMgr.Instance.CloseTopLayer();

                    CurrencyStorePanel.OpenCurrency();
                }
                else // Beta
                    ConfirmationPopupPanel.Build()
                    .Title( "Unavailable" )
                    .TMessage( "DilithiumShortageBetaMessage" )
                    .UseBigConfirm( true )
                    .ConfirmText( LanguageManager.Get( "Okay" ) )
                    .Show();
            });
        }

        if (stimpackBtn != null)
            stimpackBtn.onClick.AddListener(delegate { ItemInfoPopup.ShowMessage(LanguageManager.Get("StimPackBonus"), LanguageManager.Get("StimPackDescription"), new ImageRef("supply_kit_equipment", "atlas_stt_icons_info")); });

        // Visibility and balances are refreshed before subscribing to money changes, so the texts
        // are current even if no change event arrives.
        UpdateVisibility();

        UpdateMoney();
		
        Account.Instance.OnMoneyChange += UpdateMoney;
    }

    public void Close()
    {
        // Close hides the overlay as well, whatever isInteractable was passed to Open.
        mainGroup.SetVisible(false);
        overlayGroup.SetVisible(false);
        Cleanup();
    }

    public void Cleanup()
    {
        Account.Instance.OnMoneyChange -= UpdateMoney;
        Account.Instance.OnVipLevelChange -= OnVipLevelChange;

        if (creditsBtn != null)
            creditsBtn.onClick.RemoveAllListeners();

        if (meritsBtn != null)
            meritsBtn.onClick.RemoveAllListeners();

        if (dilithiumBtn != null)
            dilithiumBtn.onClick.RemoveAllListeners();
	
        if (honorBtn != null)
            honorBtn.onClick.RemoveAllListeners();

        if (shuttleTokenBtn != null)
            shuttleTokenBtn.onClick.RemoveAllListeners();

        if (intelBtn != null)
            intelBtn.onClick.RemoveAllListeners();

        if (stimpackBtn != null)
            stimpackBtn.onClick.RemoveAllListeners();

        // Cleanup hides the stim pack timer; the UpdateVisibility call in the next Open shows it
        // again if showStimPack is set.
        if (stimpackTimer != null)
            stimpackTimer.Show(false);
    }


    /// <summary>
    /// creditsTxt, meritsTxt and dilithiumTxt are used without null checks, so they must be
    /// assigned on any instance that calls Open.
    /// </summary>
    void UpdateMoney()
    {
        Account account = Account.Instance;

        creditsTxt.text = account.money.ToString();
        meritsTxt.text = account.premiumEarnable.ToString();
        dilithiumTxt.text = account.premiumPurchasable.ToString();

        if (shuttleTokenText != null)
            shuttleTokenText.text = account.shuttleRentalTokens.ToString();

        if (honorTxt != null)
            honorTxt.text = account.honor.ToString();

        if (energyBtn != null)
            energyBtn.UpdateEnergyUI();
        if (ticketBtn != null)
            ticketBtn.UpdateUI();

        // Intel is read through GetCurrency; UpdateIntel is also public and refreshes only the
        // intel text.
        UpdateIntel();
    }

    void OnVipLevelChange()
    {
        Account account = Account.Instance;
        // The title formats the localized VipLevelUp string with the account's new VIP level, and
        // the change is then reported to Swrve.
        NotificationPopupPanel.Build().Icon(new ImageRef("icon_diplomacy_skill", "atlas_stt_icons_info")).Title(string.Format(LanguageManager.Get("VipLevelUp"), account.vipLevel)).Show();
        Swrve.SendVipLevelChangedEvent();
    }

    public void UpdateIntel()
    {
        if( intelTxt != null )
            intelTxt.text = Account.Instance.GetCurrency( Currency.Intel ).ToString();
    }

    /// <summary>
    /// Closes the full-screen and store layers, then opens the daily view, either in the v2
    /// activities panel or in DailyActivityPanel depending on the environment flag.
    /// </summary>
    private void OnMeritsNavigationConfirm()
    {
        UIMgr.Instance.CloseLayer(UIMgr.LayerNames.Fullscreen);
        UIMgr.Instance.CloseLayer(UIMgr.LayerNames.Store);

        if( Account.Instance.environment.useV2ActivitiesPanel )
        {
            Game.Activities.ActivitiesPanel.OpenTo( Game.Activities.ActivitiesPanel.View.Daily, false );
        }
        else
        {
            UIMgr.Instance.GotoPanel(typeof(DailyActivityPanel));
        }
    }
	    
}
