/*
 * Displays one starbase room as a view in a virtual list. Set takes a StarbaseRoomData and fills
 * in the name, level, background, bonuses and donation progress. It colors the room by
 * recommendation and built status, then TransitionRoomState shows only the group that fits the
 * room's state. Buttons lead to server requests for donating, recommending, starting an upgrade
 * and buying a speed-up. While the room is upgrading it subscribes to the per-second notification
 * to advance the timer, and it requests completion once time runs out; Set and OnDisable
 * unsubscribe that handler.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.Serialization;
using TMPro;
using Assets.AlvaTra.Scripts.ServerState.Starbase;
using Assets.AlvaTra.Scripts.UI.Messages;

public class StarbaseRoom : MonoBehaviour, VirtualList.IViewFor<StarbaseRoomData>
{
    public Color defaultColor;
    public Color UpgradingColor;
    public Color recommendedColor;
    public Color unbuiltColor;

    public Image bgImg;
    public Image[] colorableImgs;

    public WebSprite roomSprite;
    public Material upgradingMaterial;
    public Material defaultMaterial;
    public Material unbuiltMaterial;
    public GameObject speedUpFx;

    [Header("Header")]
    public TMPro.TextMeshProUGUI roomNameTxt;
    public NotificationIcon notificationIcon;
    public TMPro.TextMeshProUGUI roomLevelTxt;
    public GameObject currentlyRecommended;
    public Button recommendBtn;
    public Image recommendImg;
    public Image upgradingImg;
    public Sprite recommendedFullSprite;
    public Sprite recommendedEmptySprite;

    [Header("Bonus Group")]
    public GameObject currentBonusRoot;
    public GameObject nextBonusRoot;
    public GameObject buffPrefab;

    [Header("Donate Group")]
    public GameObject donateGrp;
    public StarbaseDonationItemPrefab[] donationItems;
    public Button donateBtn;

    [Header("Complete Group")]
    public GameObject completeGrp;
    public GameObject blockedSubGrp;
    public Button upgradeBtn;
    public TMPro.TextMeshProUGUI upgradeBtnText;
    public TMPro.TextMeshProUGUI blockedReasonTxt;
    public GameObject maxLevelSubGrp;

    [Header("Upgrading Group")]
    public GameObject upgradingGrp;
    public AnimatedSlider upgradeSlider;
    public TMPro.TextMeshProUGUI upgradeTimerTxt;
    public BuyButton speedUpBtn;

    [Header("Donation SFX")]
    public GameObject donationSFXGrp;
    public GameObject levelUpSFXGrp;
    public GameObject startUpgradeSFX;
    public GameObject completeUpgradeSFX;

    public GameObject footerObj;

    /// <summary>
    /// Current room data, which every property and handler reads, so Set must have run before any
    /// of them.
    /// </summary>
    public StarbaseRoomData _roomData;

    public List<DonationCost> DonationOptions
    {
        // Costs for reaching the next level, not the current one.
        get { return _roomData.NextUpgrade.DonationCosts; }
    }

    public Starbase Starbase
    {
        get { return Account.Instance.character.Starbase; }
    }

    public int Id
    {
        get { return _roomData.RoomTypeId; }
    }

    private string RoomLevel
    {
        // Level 0 means the room is not built yet; for example, level 3 gives "Lv. 3".
        get { return _roomData.Level == 0 ? "Unbuilt" : string.Format("Lv. {0}", _roomData.Level); }
    }

    private StarbaseMainPanel _starbaseMainPanel;
    private StarbaseMainPanel StarbaseMainPanel
    {
        // The panel is looked up on first use and cached for later calls.
        get { return _starbaseMainPanel ?? (_starbaseMainPanel = UIMgr.Instance.FindPanel<StarbaseMainPanel>()); }
    }

    public void Set(StarbaseRoomData roomData)
    {
        // Unsubscribing first keeps a reused view from keeping the timer handler of its previous
        // room. TransitionRoomState subscribes again only in the Upgrading state, so the handler
        // is attached at most once.
        TalreRia.Notification.instance.EverySecond -= UpdateUpgradeTimer;
        _roomData = roomData;

        roomSprite.ImageRef = _roomData.Background;
        roomNameTxt.text = _roomData.Name;
        roomLevelTxt.text = _roomData.Level.ToString();

        // The Upgrading and MaxLevel states later replace the material chosen here.
        if (_roomData.Level > 0)
        {
            roomLevelTxt.color = UIConfig.UIColor.HighlightOrange;
            roomSprite.GetComponent<Image>().material = defaultMaterial;
            roomSprite.GetComponent<Image>().color = UIConfig.UIColor.GrayLight;
        }
        else
        {
            roomLevelTxt.color = UIConfig.UIColor.DisabledGrey;
            roomSprite.GetComponent<Image>().material = unbuiltMaterial;
            roomSprite.GetComponent<Image>().color = UIConfig.UIColor.GrayDark;
        }

        currentlyRecommended.SetActive(_roomData.RecommendedAndDonatable);

        CreateBuffList();
        CreateDonationItems();

        // Resets to the empty look first so a reused view does not keep the full icon of a
        // previously recommended room.
        recommendImg.color = UIConfig.UIColor.BlueShadow;
        recommendImg.sprite = recommendedEmptySprite;

        //Set colors based on recommendation status
        if (_roomData.RecommendedAndDonatable)
        {
            foreach (var image in colorableImgs)
            {
                image.color = recommendedColor;
            }
            recommendImg.color = UIConfig.UIColor.DefaultBlue;
            recommendImg.sprite = recommendedFullSprite;
        }
        else if (_roomData.Level == 0)
        {
            foreach (var image in colorableImgs)
            {
                image.color = unbuiltColor;
            }
        }
        else
        {
            foreach (var image in colorableImgs)
            {
                image.color = defaultColor;
            }
        }

        //Client side check for UI affordance, not an actual check for permissions
        if (Account.Instance.IsFleetLeader() || Account.Instance.IsFleetOfficer())
        {
            recommendBtn.gameObject.SetActive(true);
            // Clearing before adding leaves a single handler no matter how often Set runs.
            recommendBtn.onClick.RemoveAllListeners();
            recommendBtn.onClick.AddListener(SetRecommended);
        }
        else
        {
            recommendBtn.gameObject.SetActive(false);
        }

        // Runs last because the Upgrading and MaxLevel branches override the recommendation
        // widgets, material and colors set above.
        TransitionRoomState(_roomData.State);
    }

    private void OnDestory()
    {
        TalreRia.Notification.instance.EverySecond -= UpdateUpgradeTimer;
    }

    private void OnDisable()
    {
        TalreRia.Notification.instance.EverySecond -= UpdateUpgradeTimer;
    }

    private void BeginRoomUpgrade()
    {
        // Besides leaders and officers, any member may start upgrades of rooms whose symbol is
        // listed in the starbase's ReclamatorRooms.
        if (Account.Instance.IsFleetLeader() || Account.Instance.IsFleetOfficer()
            || Starbase.ReclamatorRooms.Contains(_roomData.Symbol))
        {
            // The UI stays locked until OnBeginUpgradeSuccess unlocks it; failures go to the
            // standard error handler.
            UIMgr.Instance.IsUILocked = true;
            StarbaseMessages.StartUpgrade(_roomData.RoomTypeId, OnBeginUpgradeSuccess, ErrorPanel.DoStandardError);
        } 
    }

    private void FinishUpgrade()
    {
        // Called from the timer once the finish time has passed; unlike the start request, it does
        // not lock the UI.
        StarbaseMessages.CompleteUpgrade(_roomData.RoomTypeId, OnCompleteUpgradeSuccess, ErrorPanel.DoStandardError);
    }

    private void OnBeginUpgradeSuccess(NetMsg.Response response)
    {
        UIMgr.Instance.IsUILocked = false;

        // update main panel info
        StarbaseMainPanel.RefreshStarbaseData();

        //FX
        Instantiate(startUpgradeSFX, transform.position, Quaternion.identity);

        // Reclamator rooms also get a confirmation popup with a localized title and message.
        if (Starbase.ReclamatorRooms.Contains(_roomData.Symbol))
        {
            ConfirmationPopupPanel.Builder builder = ConfirmationPopupPanel.Build()
                .UseBigConfirm(true)
                .TMessage("ReclamatorBuilt")
                .TTitle("ReclamatorBuiltTitle");
            builder.Show();
        }
    }

    void OnCompleteUpgradeSuccess(NetMsg.Response response)
    {
        // update main panel info
        StarbaseMainPanel.RefreshStarbaseData();

        //FX
        Instantiate(completeUpgradeSFX, transform.position, Quaternion.identity);
    }

    private void SetRecommended()
    {
        //Client side check for UI affordance, not an actual check for permissions
        if (Account.Instance.IsFleetLeader() || Account.Instance.IsFleetOfficer())
        {
            UIMgr.Instance.IsUILocked = true;
            // Requests the opposite of the room's current recommendation flag.
            StarbaseMessages.SetRecommended(!_roomData.RecommendedAndDonatable, _roomData.id, OnSetRecommendedSuccess, ErrorPanel.DoStandardError);
            currentlyRecommended.SetActive(_roomData.RecommendedAndDonatable);
        }
    }

    private void OnSetRecommendedSuccess(NetMsg.Response response)
    {
        string popupMsg;
        ImageRef icon;
        // Message and icon follow the recommendation flag held in _roomData when the response
        // arrives.
        if (_roomData.RecommendedAndDonatable)
        {
            popupMsg = (_roomData.Name) + " is now recommended for all fleet members.";
            icon = new ImageRef("recommended_full", "atlas_stt_icons_info");
        }
        else
        {
            popupMsg = _roomData.Name + " is no longer recommended.";
            icon = new ImageRef("recommended_empty", "atlas_stt_icons_info");
        }
        UIMgr.Instance.IsUILocked = false;

        //refresh feed on starbase room recommend success
        StarbaseMainPanel.RefreshStarbaseData();
        NotificationPopupPanel.Build().Icon(icon).Title(string.Format(popupMsg)).Show();
    }

    private void OpenDonationPopUp()
    {
        StarbaseDonationPanel.Show(this, StarbaseMainPanel); 
    }

    private void CreateBuffList()
    {
        // Next-level item rewards and current buffs both go into the current-bonus root, and
        // next-level buffs go into the next-bonus root. Only current buffs are styled as active.
        List<Item> currentBuffsToShow = _roomData.CurrentUpgrade.Buffs;
        List<Item> nextBuffsToShow    = _roomData.NextUpgrade.Buffs;
        List<Item> nextLevelRewards   = _roomData.NextUpgrade.Items;

        currentBonusRoot.transform.ClearChildren();
        nextBonusRoot.transform.ClearChildren();

        // Rewards are added before current buffs, so they appear first in the shared root.
        for (int i = 0; i < nextLevelRewards.Count; i++)
        {
            if (i == 0) currentBonusRoot.transform.ClearChildren();
            InstantiateBonusDisplay(nextLevelRewards[i], currentBonusRoot.transform, false);
        }

        for (int i = 0; i < currentBuffsToShow.Count; i++)
        {
            if (nextLevelRewards.Count == 0 && i == 0)
            {
                currentBonusRoot.transform.ClearChildren();
            }
            InstantiateBonusDisplay(currentBuffsToShow[i], currentBonusRoot.transform, true);
        }

        for (int i = 0; i < nextBuffsToShow.Count; i++)
        {
            if (i == 0) nextBonusRoot.transform.ClearChildren();
            InstantiateBonusDisplay(nextBuffsToShow[i], nextBonusRoot.transform, false);
        }
    }

    private GameObject InstantiateBonusDisplay(Item buffItem, Transform parentTransform, bool isActive)
    {
        GameObject prefab = GameObject.Instantiate(buffPrefab);
        // Passing false keeps the prefab's local layout values under the new parent instead of
        // preserving its world position.
        prefab.transform.SetParent(parentTransform, false);
        BonusPrefab starbaseCurrentBonusComponent = prefab.GetComponent<BonusPrefab>();
        starbaseCurrentBonusComponent.bonusTxt.text = buffItem.Name;
        starbaseCurrentBonusComponent.bonusSprite.ImageRef = buffItem.icon;
        // The style depends on the active flag, the room level and whether the room is built,
        // meaning level is not 0.
        starbaseCurrentBonusComponent.SetStyle(isActive, _roomData.Level, _roomData.Level != 0, false);
        return prefab;
    }

    private void CreateDonationItems()
    {
        // Colors become hex strings for TextMeshPro rich-text color tags.
        var orangeColor = ColorUtility.ToHtmlStringRGB(UIConfig.UIColor.OrangeHighlight);
        var grayColor = ColorUtility.ToHtmlStringRGB(UIConfig.UIColor.DisabledGrey);

        // Every slot is hidden first, and then only as many as there are donation costs are shown
        // again. Costs beyond the number of slots are not displayed.
        for (int i = 0; i < donationItems.Length; i++)
        {
            donationItems[i].gameObject.SetActive(false);
        }

        List<DonationCost> donationOptions = _roomData.NextUpgrade.DonationCosts;
        for (int i = 0; i < donationOptions.Count; i++)
        {
            if (i < donationItems.Length)
            {
                DonationCost cost = donationOptions[i];
                // The item is looked up by symbol among the fleet items, and the lines below
                // dereference it, so each cost's symbol must exist there.
                Item donationItem = Account.Instance.character.Starbase.FleetItems.Find(x => x.symbol == cost.ItemSymbol);
                var item = donationItems[i];
                item.gameObject.SetActive(true);
                item.DonationItem = donationItem;

                item.ownedQtyTxt.text = Item.InventoryCount((int)donationItem.id).ToString();
                donationItems[i].GetComponent<ItemDisplay>().Set(donationItem, true, null);
                // Shows current over total with the current value clamped to 0..total; for
                // example, 120 of 100 points shows 100 in orange over 100 in gray.
                item.donationQtyTxt.text = string.Format("<color=#{0}>{1}<color=#{2}>/{3}", orangeColor, Mathf.Clamp(cost.CurrentPoints, 0, cost.TotalRequired), grayColor, cost.TotalRequired);
                item.imageSprite.ImageRef = donationItem.icon;
                // The fill fraction is clamped to 0..1; for example, 30 of 120 points gives 0.25.
                item.donationSlider.SetValue(Mathf.Clamp((float)cost.CurrentPoints / (float)cost.TotalRequired, 0f, 1f));
            }
        }
    }

    private void UpdateUpgradeTimer()
    {
        // Only locked rooms update; the handler is attached only in the Upgrading state.
        if (_roomData.Locked)
        {
            // When the finish time has passed, completion is requested and the handler
            // unsubscribes so the request is not repeated next second. The slider and text still
            // update on this tick.
            if (_roomData.UpgradedFinishTime.SecondsFromNow <= 0f)
            {
                FinishUpgrade();
                TalreRia.Notification.instance.EverySecond -= UpdateUpgradeTimer;
            }

            // The fill is the elapsed fraction of the upgrade time; for example, 600 s in total
            // with 150 s left gives 1 - 0.25 = 0.75.
            var fillAmount = 1f - Mathf.Clamp(_roomData.UpgradedFinishTime.SecondsFromNow / (_roomData.NextUpgrade.TimeToUpgrade), 0f, 1f);
            upgradeSlider.SetValue(fillAmount);

            upgradeTimerTxt.text = _roomData.UpgradedFinishTime.FormatSecondsFromNow();
        }
    }

    private void TransitionRoomState(RoomState newState)
    {
        // All state groups are hidden and the footer image is enabled first, so each case turns on
        // only what it needs.
        donateGrp.SetActive(false);
        blockedSubGrp.SetActive(false);
        
        completeGrp.SetActive(false);
        upgradeBtn.gameObject.SetActive(false);
        
        upgradingGrp.SetActive(false);
        
        maxLevelSubGrp.SetActive(false);

        upgradingImg.gameObject.SetActive(false);

       footerObj.GetComponent<Image>().enabled = true;

        switch(newState)
        {
            case RoomState.Donating:
                donateGrp.SetActive(true);
                // The button stays visible but is inert when the starbase has no donations
                // remaining.
                donateBtn.interactable = (Starbase.DonationsRemaining > 0);
                donateBtn.onClick.RemoveAllListeners();
                donateBtn.onClick.AddListener(OpenDonationPopUp);
                break;
            // Members see why they cannot upgrade, officers get the upgrade button, and the
            // blocked state shows a queue reason.
            case RoomState.ReadyForUpgradeMember:
                completeGrp.SetActive(true);
                blockedSubGrp.SetActive(true);
                blockedReasonTxt.text = LanguageManager.Get("StarbaseBlockedReason1Member");
                break;
            case RoomState.ReadyForUpgradeOfficer:
                completeGrp.SetActive(true);
                upgradeBtn.gameObject.SetActive(true);
                upgradeBtn.onClick.RemoveAllListeners();
                upgradeBtn.onClick.AddListener(BeginRoomUpgrade);
                if(Starbase.ReclamatorRooms.Contains(_roomData.Symbol))
                {
                    upgradeBtnText.text = LanguageManager.Get("ReclamatorUpgradeBtn");
                }
                else
                {
                    upgradeBtnText.text = LanguageManager.Get("UpgradeShip");
                }
                break;
            case RoomState.ReadyForUpgradeBlocked:
                completeGrp.SetActive(true);
                blockedSubGrp.SetActive(true);
                blockedReasonTxt.text = LanguageManager.Get("StarbaseBlockedReason2Queue");
                break;
            case RoomState.Upgrading:
                upgradingGrp.SetActive(true);
                // Subscribes the per-second timer; because Set unsubscribes beforehand, the
                // handler is attached once per Set.
                TalreRia.Notification.instance.EverySecond += UpdateUpgradeTimer;

                // The speed-up price and rate come from the starbase, not the room, and the price
                // is charged in the premium_purchasable currency.
                int costInAcceleration = Account.Instance.character.Starbase.AccelerationCost;
                speedUpBtn.Set(LanguageManager.Get("StarbaseSpeedUpBuild", Account.Instance.character.Starbase.AccelerationRate),
                                new Cost(costInAcceleration, CurrencyUtils.FromString("premium_purchasable"))
                              );
                speedUpBtn.button.onClick.RemoveAllListeners();
                speedUpBtn.button.onClick.AddListener(PopupConfirmation);

                upgradingImg.gameObject.SetActive(true);
                
                // The recommendation controls, material and colors set earlier in Set are
                // overridden while the room upgrades.
                currentlyRecommended.SetActive(false);
                recommendBtn.gameObject.SetActive(false);
                roomSprite.GetComponent<Image>().material = upgradingMaterial;

                foreach (var image in colorableImgs)
                {
                    image.color = UpgradingColor;
                }
                break;
            case RoomState.MaxLevel:
                completeGrp.SetActive(true);
                maxLevelSubGrp.SetActive(true);

                // Max-level rooms hide the footer image, hide recommendation controls and clear
                // the room material.
                footerObj.GetComponent<Image>().enabled = false;

                currentlyRecommended.SetActive(false);
                recommendBtn.gameObject.SetActive(false);
                roomSprite.GetComponent<Image>().material = null;
                break;
            default:
                Debug.LogError("An invalid RoomState was somehow reached");
                break;
        }
    }

    private void PopupConfirmation()
    {
        // Nothing is sent until the purchase popup is confirmed, and the cost is read again from
        // the starbase at this point.
        PurchasePopupPanel.Build()
                        .Cost(new Cost(Account.Instance.character.Starbase.AccelerationCost, CurrencyUtils.FromString("premium_purchasable")))
                        .TitleKey("PurchaseConfirm")
                        .Message(LanguageManager.Get("ReadyToSpeed"))
                        .OnCompletion(delegate()
                        {
                            // The UI stays locked until SpeedUpSuccess or SpeedUpError unlocks it.
                            UIMgr.Instance.IsUILocked = true;
                            StarbaseMessages.PurchaseSpeedUp(_roomData.id, _roomData.Name, SpeedUpSuccess, SpeedUpError);
                        })
                        .Show();
    }

    private void SpeedUpSuccess(NetMsg.Response response)
    {
        UIMgr.Instance.IsUILocked = false;

        // Updates the timer at once instead of waiting for the next tick, then punches the text
        // scale and spawns the speed-up effect.
        UpdateUpgradeTimer();
        upgradeTimerTxt.rectTransform.DOPunchScale(new Vector3(1.4f, 1.4f, 1), 0.3f, 0, 0);
        upgradeTimerTxt.color = UIConfig.UIColor.White;

        Instantiate(speedUpFx, upgradeTimerTxt.transform.position, Quaternion.identity);
    }

    private void SpeedUpError(NetMsg.Response response)
    {
        // Unlocks the UI so the player is not stuck after a failed purchase; only a log entry
        // records the failure.
        UIMgr.Instance.IsUILocked = false;
        Debug.LogError("Couldn't purchase room speed up");
    }

}
