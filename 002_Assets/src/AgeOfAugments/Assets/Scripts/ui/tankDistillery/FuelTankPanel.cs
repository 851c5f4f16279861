/*
 * Lets the player put item stacks into a fuel tank for a chosen equipment archetype, then
 * replicate that archetype once the tank's fuel reaches the server-configured cost. Open sets the
 * target and computes progress. AddItemToFuelTank adds units one at a time until the tank is full.
 * Refresh prunes empty entries, sorts them and rebinds the grid, which uses this class as its list
 * source through SetItem and Count. Replicating checks the currency cost, asks for confirmation,
 * locks the UI and sends the consumption map. On success a reward popup plays and then
 * onReplicationComplete is called. FuelComponents is created in Start, which must run before items
 * are added.
 */
using System.Collections.Generic;
using System.Linq;
using DoozyUI;
using UnityEngine;
using UnityEngine.UI;

public class FuelTankPanel : MonoBehaviour, VirtualList.IListSource
{
    [Header("General")]
    public TMPro.TextMeshProUGUI FuelTankTitleText;
    public TMPro.TextMeshProUGUI ReplicatorProgressBarText;
    public AnimatedSlider ReplicatorProgressBar;
    
    public ScrollRect FuelTankScrollRect;
    public VirtualList.VirtualGridList FuelTankGridList;
    
    // Replicate
    [Header("Replicator")]
    public Image ProgressBarFillImg;
    public ItemDisplay ReplicatorTargetItemDisplay;
    public TMPro.TextMeshProUGUI ReplicatorTargetItemNameText;
    public TMPro.TextMeshProUGUI ReplicatorTargetItemRarityText;
    public Button ReplicateButton;
    public TMPro.TextMeshProUGUI ReplicateButtonText;
    public TMPro.TextMeshProUGUI ReplicateCostText;


    // Replicate Anim
    public GameObject RewardBlackoutPanel;
    public GameObject ReplicateSuccessParticles;

    /// <summary>
    /// Components currently in the tank, each carrying its own FuelTankQuantity. Entries at zero or
    /// below are dropped by Refresh.
    /// </summary>
    private List<FuelComponentDisplay> FuelComponents;

    /// <summary>
    /// Called with the component and its tank quantity when a tank tile is tapped. The grid is
    /// refreshed afterwards.
    /// </summary>
    public System.Action<object, int> OnFuelTankComponentClicked;
    public System.Action onReplicationComplete;


    /// <summary>
    /// Target archetype of the current session; Close sets it back to null.
    /// </summary>
    private EquipmentArchetype replicatorTargetArchetype;

    private void Start()
    {
        FuelComponents = new List<FuelComponentDisplay>();
        ReplicatorProgressBar.SetValue(0);    
        ReplicateButton.onClick.AddListener(delegate { AttemptReplication(); }); 
    }

    public void Open(EquipmentArchetype targetArchetype)
    {
        replicatorTargetArchetype = targetArchetype;

        RewardBlackoutPanel.SetActive(false);
        ReplicateSuccessParticles.SetActive(false);

        FuelTankTitleText.text = LanguageManager.Get("FuelTankTitle");
        ReplicateButtonText.text = LanguageManager.Get("ReplicateAction");
        ReplicatorTargetItemDisplay.Set(replicatorTargetArchetype, true);
        ReplicatorTargetItemNameText.text = replicatorTargetArchetype.name;
        ReplicatorTargetItemRarityText.text = ItemInfoPopup.GetRarityText(replicatorTargetArchetype.rarity, replicatorTargetArchetype.type);
        // The currency cost is looked up by the target's rarity. AttemptReplication repeats the
        // same lookup when the button is pressed.
        ReplicateCostText.text = ConfigFromServer.Instance.replicatorConfig.GetCurrencyCost(replicatorTargetArchetype.rarity).Amount.ToString();
        CalculateReplicateProgress();
    }
    void AttemptReplication()
    {
        Cost replicateCost = ConfigFromServer.Instance.replicatorConfig.GetCurrencyCost(replicatorTargetArchetype.rarity);
        // Not enough currency opens the purchase popup instead of replicating.
        if (!Account.Instance.CanPay(replicateCost))
        {
            PurchasePopupPanel.Build()
                .Cost(replicateCost)
                .Show();
            return;
        }

        // Ask the player to confirm the replication.
        if (FuelTankIsFull())
        {
            // A full tank asks for confirmation with the tank contents attached, and only
            // confirming calls Replicate. A tank below 100% only shows a warning.
            ConfirmationPopupPanel.Build()
                         .TTitle("ReplicatorGeneralWarningTitle")
                         .TMessage("ReplicatorActionPopupWarningBody")
                         .OnConfirm(Replicate)
                         .FuelTank(FuelComponents)
                         .Show();
        }
        else // Otherwise tell the player the tank needs more fuel.
        {
            ConfirmationPopupPanel.Build()
                .TTitle("FuelPopupWarningTitle")
                .TMessage("FuelPopupWarningBody")
                .UseBigConfirm()
                .Show();
        }
    }

    public bool FuelTankIsFull()
    {
        // Reads the slider value written by CalculateReplicateProgress, so it is only current
        // after that method has run.
        return ReplicatorProgressBar.value >= 1;
    }

    void Replicate()
    {
        // Get mapping of fuel to use
        Dictionary<int, int> replicateConsumption = new Dictionary<int, int>();
        for (int i = 0; i < FuelComponents.Count; i++)
        {
            // Components must have distinct archetype ids here, because Dictionary.Add throws on a
            // repeated key.
            replicateConsumption.Add(FuelComponents[i].Item.ArchetypeId, FuelComponents[i].FuelTankQuantity);
        }

        // OnReplicateSuccess and the latinum failure branch unlock the UI. Other failures go to
        // the standard error handler.
        UIMgr.Instance.IsUILocked = true;
        ItemMessages.Replicate(replicatorTargetArchetype.id, replicateConsumption, OnReplicateSuccess, OnReplicateFailed);
    }

    void OnReplicateFailed(NetMsg.Response response)
    {
        if (response != null)
        {
            // A Bad Request for a target whose symbol contains "latinum" gets its own popup. Any
            // other failure, including a null response, goes to the standard error handler.
            var code = TalreRia.WebRequestUtil.GetStatusCode(response.rawRequest);
            if (code == TalreRia.Net.HttpStatusCode.BadRequest)
            {
                if (replicatorTargetArchetype.symbol.Contains("latinum"))
                {
                    UIMgr.Instance.IsUILocked = false;
                    ConfirmationPopupPanel.Build()
                                          .TTitle("ReplicateLatinumTitle")
                                          .TMessage("ReplicateLatinumMessage")
                                          .UseBigConfirm()
                                          .Show();
                    return;
                }
            }
        }

        ErrorPanel.DoStandardErrorUnlockUI(response);
    }

    void OnReplicateSuccess(NetMsg.Response response)
    {
        UIMgr.Instance.IsUILocked = false;
        RewardBlackoutPanel.SetActive(true);
        ReplicateSuccessParticles.SetActive(true);
        ParticleSystem[] replicateParticles = ReplicateSuccessParticles.gameObject.GetComponentsInChildren<ParticleSystem>();
        for (int i = 0; i < replicateParticles.Length; i++)
        {
            replicateParticles[i].Play();
        }

        SpecialRewardPopup popup = SpecialRewardPopup.Get();
        // The handler is subscribed before the item is shown, so the cleanup runs when the popup's
        // animations finish. The handler removes itself there.
        popup.PopupAnimationsComplete += AfterReplicateAnimation;
        // Shows the replicated archetype for 2 seconds, with both vector arguments set to half of
        // one.
        popup.ShowItem(replicatorTargetArchetype, Vector3.one / 2, Vector3.one / 2, displayTime: 2f);
    }

    void AfterReplicateAnimation()
    {
        SpecialRewardPopup popup = SpecialRewardPopup.Get();
        // Unsubscribing stops later uses of the popup from running this cleanup again.
        popup.PopupAnimationsComplete -= AfterReplicateAnimation;

        RewardBlackoutPanel.SetActive(false);
        ReplicateSuccessParticles.SetActive(false);

        // call back up to the ReplicatorPopup
        if (onReplicationComplete != null)
        {
            onReplicationComplete();
        }
    }
    
    public void AddItemToFuelTank(object target, int quantity = 1)
    {
        FuelComponentDisplay fuelItem = target as FuelComponentDisplay;
        if (fuelItem == null) return;
        // Targets that are not fuel components, and any add to a full tank, are ignored.
        if (FuelTankIsFull()) return;

        if (!FuelComponents.Contains(fuelItem))
        {
            FuelComponents.Add(fuelItem);
        }

        // add to the manifest tank until full
        for (int i = 0; i < quantity; i++)
        {
            // Adds one unit at a time and recomputes progress after each, so the loop stops as
            // soon as the tank fills. Asking for 5 units when 2 reach 100% adds only 2.
            if (!FuelTankIsFull())
            {
                fuelItem.IncreaseFuelTankQuantity(1);
                CalculateReplicateProgress();
            }
            else
            {
                break;
            }
        }
        // A component added with no units is removed again by Refresh.
        Refresh();
    }
    
    public void Close()
    {
        replicatorTargetArchetype = null;
        // Only the list references are cleared; each component object keeps its own
        // FuelTankQuantity.
        FuelComponents.Clear();
        FuelTankGridList.Clear();
    }
    
    void Refresh()
    {
        // Remove the 0's
        List<FuelComponentDisplay> zeroItems = new List<FuelComponentDisplay>();
        // Zero entries are collected first and removed in a second pass, so the list is not
        // changed while it is being indexed.
        for (int i = 0; i < FuelComponents.Count; i++)
        {
            FuelComponentDisplay item = FuelComponents[i];
            if (item.FuelTankQuantity <= 0)
            {
                zeroItems.Add(item);
            }
        }

        for (int i = 0; i < zeroItems.Count; i++)
        {
            FuelComponents.Remove(zeroItems[i]);
        }

        // Sort by fuel value, then by name
        FuelComponents.Sort(HasLesserFuelValue);

        // Recalculate the progress
        CalculateReplicateProgress();

        // Passes this panel to the grid as its source again after sorting.
        FuelTankGridList.SetSource(this);
    }

    int HasLesserFuelValue(FuelComponentDisplay x, FuelComponentDisplay y)
    {
        // Orders by the config's fuel comparison first, and falls back to item name when that
        // reports a tie.
        int compare = ConfigFromServer.Instance.replicatorConfig.HasLesserFuelValue(x.Item, y.Item);
        if (compare != 0) { return compare; }
        return x.Item.Name.CompareTo(y.Item.Name);
    }

    void CalculateReplicateProgress()
    {
        // Progress is the summed fuel value of all components divided by the target's fuel cost,
        // clamped to 0..1. A cost of 200 with values 50 and 120 gives 0.85, shown as 85.00%.
        int fuelTankTotal = ConfigFromServer.Instance.replicatorConfig.GetFuelCost(replicatorTargetArchetype.type, replicatorTargetArchetype.rarity);
        float fuelFractionTotal = 0;
        for (int i = 0; i < FuelComponents.Count; i++)
        {
            FuelComponentDisplay fuelComponent = FuelComponents[i];
            int fuelAmt = ConfigFromServer.Instance.replicatorConfig.GetFuelValue(fuelComponent.Item, fuelComponent.FuelTankQuantity);
            fuelFractionTotal += fuelAmt;
        }

        float progress = Mathf.Clamp(fuelFractionTotal / fuelTankTotal, 0f, 1f);
        ReplicatorProgressBar.value = progress;
        ReplicatorProgressBarText.text = string.Format("{0:F2}%", (progress * 100f));

        // toggle the replicate button off if needed
        if (FuelTankIsFull())
        {
            ProgressBarFillImg.color = UIConfig.UIColor.Orange;
             
            ColorBlock buttonColors = ReplicateButton.colors;
            buttonColors.normalColor = UIConfig.UIColor.Orange;
            buttonColors.pressedColor = UIConfig.UIColor.HighlightOrange;
            buttonColors.highlightedColor = UIConfig.UIColor.HighlightOrange;
            ReplicateButton.colors = buttonColors;
        }
        else
        {
            ProgressBarFillImg.color = UIConfig.UIColor.Blue;
             
            ColorBlock buttonColors = ReplicateButton.colors;
            buttonColors.normalColor = UIConfig.UIColor.Blue;
            buttonColors.pressedColor = UIConfig.UIColor.BlueHighlight;
            buttonColors.highlightedColor = UIConfig.UIColor.BlueHighlight;
            ReplicateButton.colors = buttonColors;
        }
    }

    public void SetItem(GameObject view, int index)
    {
        // The grid supplies an index below Count into the sorted list.
        FuelComponentDisplay fuelComponent = FuelComponents[index];

        ItemDisplay fuelDisplay = view.GetComponent<ItemDisplay>();
        fuelDisplay.Set(fuelComponent.Item, fuelComponent.FuelTankQuantity, UIConfig.UIColor.White, null, false, () =>
        {
            // Tapping does nothing unless a handler is assigned. Afterwards Refresh prunes,
            // re-sorts and rebinds in case the handler changed the quantity.
            if(!ReferenceEquals(OnFuelTankComponentClicked, null))
            {
                OnFuelTankComponentClicked(fuelComponent, fuelComponent.FuelTankQuantity);
                Refresh();
            }
        });
    }

    public int Count
    {
        get { return FuelComponents.Count; }
    }
}
