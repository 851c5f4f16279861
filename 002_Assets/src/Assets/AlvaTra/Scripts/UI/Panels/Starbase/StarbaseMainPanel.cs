/*
 * Drives the fleet starbase screen: a virtual grid of rooms, a 3D view with a buff list, the daily
 * donation limit, fleet item counts and a countdown to the donation reset. OnEnter locks the UI,
 * starts a coroutine that polls status at a jittered interval, binds to the current starbase and
 * requests status; Success unlocks the UI and marks the panel loaded. SetStarbase moves the
 * OnChanged subscription to the new starbase and rebuilds through RefreshStarbaseData, which also
 * adjusts room states with CheckForBlockedRooms. Viewed buff symbols are kept in PlayerPrefs as a
 * JSON list, cached with a stale flag. NewBuffsCount compares them with the character's buffs to
 * drive the "new" pip.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.AlvaTra.Scripts.ServerState.Starbase;
using Assets.AlvaTra.Scripts.UI.Messages;
using Assets.AlvaTra.Scripts.Utility.YieldInstructions;
using TalreRia;
using MiniJSON;
using UnityEngine;
using UnityEngine.UI;
using VirtualList;
using WebImages;
using WebImages.Universe.Loader;

public class StarbaseMainPanel : UIPanel
{
    #region Consts

    /// <summary>
    /// Seconds added or subtracted at random to each poll interval. For example, a 60-second timer
    /// waits somewhere from 55 to 65 seconds.
    /// </summary>
    private const float Jitter = 5f;
    private const string StarbaseBuffKey = "buffs_viewed";

    #endregion

    public TopHudBar topHudBar;
    public Button backBtn;
    public Button closeBtn;
    public GameObject starbaseRoomsGrp;
    public GameObject starbase3DGrp;
    public Button showStarbase;
    public Button showRoomsBtn;
    public Image donationLimitImg;
    public ParticleSystem donationRefreshSfx;
    public StarbaseItemPrefab[] starbaseInventoryItems;
    public Button refreshLimitBtn;
    public TMPro.TextMeshProUGUI refreshTimer;
    public TMPro.TextMeshProUGUI donationLimitTxt;
    public VirtualGridList starbaseRoomVirtualList;
    public GameObject starbaseRoomRoot;
    public WebSprite bgSprite;
    public GameObject bonusRoot;
    public GameObject bonusPrefab;
    public GameObject buffCountPip;
    public TMPro.TextMeshProUGUI buffCountText;

    private Starbase starbase;
    private bool _loaded;
    private List<StarbaseRoomData> sortedStarbaseRooms;
    /// <summary>
    /// Starts true so that the first read of BuffsViewed loads from PlayerPrefs.
    /// </summary>
    private bool _hasStaleBuffViewedList = true;
    private List<string> _buffViewedList = new List<string>();

    public override UIMgr.LayerNames Layer
    {
        get { return UIMgr.LayerNames.Fullscreen; }
    }

    /// <summary>
    /// Reloads the cached list only when it is marked stale. Otherwise it returns the same list
    /// instance. A missing key, empty text or non-list JSON leaves the list empty. Entries that are
    /// not strings are added as null.
    /// </summary>
    public List<string> BuffsViewed
    {
        get
        {
            if (_hasStaleBuffViewedList)
            {
                string serializedList = PlayerPrefs.GetString(StarbaseBuffKey);
                _buffViewedList.Clear();
                if (!string.IsNullOrEmpty(serializedList))
                {
                    List<object> deserializedlist = Json.Deserialize(serializedList) as List<object>;
                    if (deserializedlist != null)
                    {
                        for (int i = 0; i < deserializedlist.Count; i++)
                        {
                            _buffViewedList.Add(deserializedlist[i] as string);
                        }
                    }
                }
                _hasStaleBuffViewedList = false;
            }
            return _buffViewedList;
        }
    }

    /// <summary>
    /// Counts buffs whose symbol is not in the viewed list. For example, buffs A, B and C with only
    /// A viewed give 2.
    /// </summary>
    private int NewBuffsCount
    {
        get
        {
            int count = 0; 
            List<Buff> buffs = Account.Instance.character.starbaseBuffs;
            for (int i = 0; i < buffs.Count; i++)
            {
                if (!BuffsViewed.Contains(buffs[i].symbol))
                    count++;
            }
            return count;
        }
    }

    /// <summary>
    /// Deleting the key and marking the cache stale makes the next read empty, so every current
    /// buff counts as new.
    /// </summary>
    public void ResetBuffPips()
    {
        PlayerPrefs.DeleteKey(StarbaseBuffKey);
        PlayerPrefs.Save();
        _hasStaleBuffViewedList = true;
        if (NewBuffsCount == 0)
        {
            buffCountPip.SetActive(false);
        }
        else
        {
            buffCountPip.SetActive(true);
        }
        buffCountText.text = NewBuffsCount.ToString();
    }

    protected override void OnEnter()
    {
        // Stays false until Success runs, so ShowRooms skips the pip update before status arrives.
        _loaded = false;
        UIMgr.Instance.IsUILocked = true;
        // OnExit ends this coroutine through StopAllCoroutines.
        StartCoroutine(CountdownRefreshStarbase());
        SetStarbase(Account.Instance.character.Starbase);
        closeBtn.onClick.AddListener(() => { Close(); });
        bgSprite.ImageRef = new ImageRef("fleet/fleet_hub/fleet_hub_bg_2");
        showStarbase.onClick.AddListener(ShowStarbase);
        showRoomsBtn.onClick.AddListener(ShowRooms);
        // Listeners run in the order they were added. ShowRooms updates the pip from the old
        // viewed list first, and then every current buff is recorded as viewed.
        showRoomsBtn.onClick.AddListener(UpdateBuffsViewed);
        refreshLimitBtn.onClick.AddListener(RefreshLimit);
        // The reply is handled by Success, which unlocks the UI. The error handler's name
        // indicates it also unlocks.
        StarbaseMessages.Status(Success, ErrorPanel.DoStandardErrorUnlockUI);
        topHudBar.showMerits = false;
        topHudBar.Open();
        backBtn.onClick.AddListener(ToFleetHub);
        ShowRooms();
        UpdateRefreshTimer();
        // Called once per second. OnExit removes it, and UpdateRefreshTimer can remove and re-add
        // it while a reset request is pending.
        Notification.instance.EverySecond += UpdateRefreshTimer;
    }

    protected override void OnExit()
    {
        StopAllCoroutines();
        // Passing null unhooks OnChanged from the old starbase, and RefreshStarbaseData then only
        // clears the list.
        SetStarbase(null);
        closeBtn.onClick.RemoveAllListeners();
        starbaseRoomVirtualList.Clear();
        backBtn.onClick.RemoveAllListeners();
        showStarbase.onClick.RemoveAllListeners();
        showRoomsBtn.onClick.RemoveAllListeners();
        refreshLimitBtn.onClick.RemoveAllListeners();
        Notification.instance.EverySecond -= UpdateRefreshTimer;
    }

    public void ShowRooms()
    {
        starbase3DGrp.SetActive(false);
        starbaseRoomsGrp.SetActive(true);
        if (_loaded)
        {
            if (NewBuffsCount == 0)
            {
                buffCountPip.SetActive(false);
            }
            else
            {
                buffCountPip.SetActive(true);
            }
            buffCountText.text = NewBuffsCount.ToString();
        }
    }

    public void ShowStarbase()
    {
        starbase3DGrp.SetActive(true);
        starbaseRoomsGrp.SetActive(false);
        FillBonusPanel();
    }

    private IEnumerator CountdownRefreshStarbase()
    {
        while (true)
        {
            float seconds = Account.Instance.environment.starbaseRefreshTimer
                + UnityEngine.Random.Range(-Jitter, Jitter);
            yield return new WaitForSeconds(seconds);
            // After each wait, requests status and rebinds without sorting. The grid keeps the
            // list from the last sorted refresh.
            yield return new WaitForNetMessage(StarbaseMessages.Status, () =>
            {
                SetStarbase(Account.Instance.character.Starbase, false);
            });
        }
    }

    private void SetStarbase(Starbase starbase, bool shouldSort = true)
    {
        // Unhooking first stops a replaced starbase from still triggering refreshes on this panel.
        if (this.starbase != null)
        {
            this.starbase.OnChanged -= RefreshStarbaseData;
        }

        this.starbase = starbase;
        RefreshStarbaseData(shouldSort);

        if (this.starbase != null)
        {
            this.starbase.OnChanged += RefreshStarbaseData;
        }
    }

    /// <summary>
    /// Clears the grid, writes "today/limit", optionally re-sorts, updates room states, and then
    /// refills the grid and item slots. It also styles the limit display by how many donations
    /// remain.
    /// </summary>
    public void RefreshStarbaseData(bool shouldSort)
    {
        starbaseRoomVirtualList.Clear();
        if (starbase != null)
        {
            donationLimitTxt.text = string.Format("{0}/{1}", starbase.DonationsToday, starbase.DonationLimit);
            if (shouldSort)
            {
                // The copy shares its room objects with starbase.Rooms, so the state changes from
                // CheckForBlockedRooms apply to both. Only the order is separate.
                sortedStarbaseRooms = new List<StarbaseRoomData>(starbase.Rooms);
                if (sortedStarbaseRooms.Count > 0)
                {
                    // Descending by Priority. For example, priorities 1, 5 and 3 become 5, 3, 1.
                    sortedStarbaseRooms.Sort((d1, d2) => d2.Priority.CompareTo(d1.Priority));
                } 
                CheckForBlockedRooms(sortedStarbaseRooms);
            }
            else
            {               
                CheckForBlockedRooms(starbase.Rooms);
            }

            starbaseRoomVirtualList.SetSource(new SimpleSource<StarbaseRoomData, StarbaseRoom>(sortedStarbaseRooms));
            SetStarbaseItems();

            // With no donations left, the limit shows "MAX" in red with a pulse, and the paid
            // reset button appears.
            refreshLimitBtn.gameObject.SetActive(starbase.DonationsRemaining <= 0);
            if (starbase.DonationsRemaining <= 0)
            {
                donationLimitTxt.text = "MAX";
                donationLimitImg.GetComponent<UIPulse>().StartPulse();
                donationLimitTxt.color = UIConfig.UIColor.RedIncomplete;
                donationLimitImg.color = UIConfig.UIColor.RedIncomplete;
            }
            else
            {
                donationLimitImg.GetComponent<UIPulse>().StopPulse();
                donationLimitTxt.color = UIConfig.UIColor.HighlightYellow;
                donationLimitImg.color = UIConfig.UIColor.BlueShadow;
            }
        }
    }

    public void RefreshStarbaseData() { RefreshStarbaseData(false); }

    /// <summary>
    /// Fills the fixed slots in fleet item order. Items past the slot count are skipped, and slots
    /// past the item count are left untouched.
    /// </summary>
    private void SetStarbaseItems()
    {
        for (int i = 0; i < starbase.FleetItems.Count; i++)
        {
            if (i < starbaseInventoryItems.Length)
            {
                StarbaseItemPrefab item = starbaseInventoryItems[i];
                item.imageSprite.ImageRef = starbase.FleetItems[i].icon;
                item.qtyTxt.text = Item.InventoryCount((int)starbase.FleetItems[i].id).ToString();
                item.gameObject.SetActive(true);
            }
        }
    }

    private void ToFleetHub()
    {
        UIMgr.Instance.GotoPanel(typeof(FleetHubPanel));
    }

    private int FleetItemInventoryCount(int id)
    {
        Item item = Account.Instance.character.items.Find(x => x.ArchetypeId == id);
        // Uses the first item with a matching ArchetypeId. Returns 0 if there is none.
        return item == null ? 0 : item.Quantity;
    }

    /// <summary>
    /// While any room is upgrading, rooms that are ready to upgrade and listed in ReclamatorRooms
    /// become blocked. When no room is upgrading, blocked rooms go back to the officer state for
    /// leaders and officers, or to the member state otherwise. For example, A Upgrading and B
    /// ReadyForUpgradeOfficer in ReclamatorRooms make B blocked.
    /// </summary>
    private void CheckForBlockedRooms(List<StarbaseRoomData> rooms)
    {
        if (rooms.Count == 0)
            return;

        bool hasUpgradingRoom = false;
        for (int i = 0; i < rooms.Count; i++)
        {
            if (rooms[i].State == RoomState.Upgrading)
            {
                hasUpgradingRoom = true;
            }
        }

        for (int i = 0; i < rooms.Count; i++)
        {
            if (rooms[i].State == RoomState.ReadyForUpgradeMember || rooms[i].State == RoomState.ReadyForUpgradeOfficer)
            {
                if (hasUpgradingRoom && starbase.ReclamatorRooms.Contains(rooms[i].Symbol))
                {
                    rooms[i].State = RoomState.ReadyForUpgradeBlocked;
                }
            }
            else if (rooms[i].State == RoomState.ReadyForUpgradeBlocked)
            {
                if (!hasUpgradingRoom)
                {
                    if (Account.Instance.IsFleetLeader() || Account.Instance.IsFleetOfficer())
                    {
                        rooms[i].State = RoomState.ReadyForUpgradeOfficer;
                    }
                    else
                    {
                        rooms[i].State = RoomState.ReadyForUpgradeMember;
                    }
                }
            }
        }
    }

    private void Success(NetMsg.Response response)
    {
        // Rebinds with sorting, so room order follows the fresh data.
        SetStarbase(Account.Instance.character.Starbase);
        UIMgr.Instance.IsUILocked = false;
        _loaded = true;
        if (NewBuffsCount == 0)
        {
            buffCountPip.SetActive(false);
        }
        else
        {
            buffCountPip.SetActive(true);
        }
        buffCountText.text = NewBuffsCount.ToString();
    }

    private void UpdateRefreshTimer()
    {
        // When the reset time passes, the handler unsubscribes itself so that no second request
        // goes out while one is pending. On success it requests status and subscribes again.
        if (Account.Instance.character.nextStarbaseDonationReset.SecondsFromNow <= 0)
        {
            UIMgr.Instance.IsUILocked = true;
            Notification.instance.EverySecond -= UpdateRefreshTimer;
            StarbaseMessages.RefreshTimer(r =>
            {
                UIMgr.Instance.IsUILocked = false;
                StarbaseMessages.Status(Success, ErrorPanel.DoStandardErrorUnlockUI);
                Notification.instance.EverySecond += UpdateRefreshTimer;
            }, ErrorPanel.DoStandardErrorUnlockUI); 
        }

        float seconds = Account.Instance.character.nextStarbaseDonationReset.SecondsFromNow;
        // Above one minute the short format is used. Otherwise the full countdown is shown.
        if (seconds > 60)
        {
            refreshTimer.text = Account.Instance.character.nextStarbaseDonationReset.FormatSecondsFromNowShort();
        }
        else
        {          
            refreshTimer.text = Account.Instance.character.nextStarbaseDonationReset.FormatSecondsFromNow();
        }   
    }

    private void RefreshLimit()
    {
        // The purchase popup calls PurchaseRefresh only when it completes.
        PurchasePopupPanel.Build()
            .Message(LanguageManager.Get("StarbasePurchaseDonationLimitReset"))
            .Cost(starbase.DonationResetCost)
            .OnCompletion(PurchaseRefresh)
            .Show();
    }

    private void PurchaseRefresh()
    {
        UIMgr.Instance.IsUILocked = true;
        StarbaseMessages.PurchaseDonationLimitReset(response =>
        {
            // The particle effect plays at the limit text once the reset purchase succeeds.
            Instantiate(donationRefreshSfx, donationLimitTxt.transform.position, Quaternion.identity);
            UIMgr.Instance.IsUILocked = false;
        }, ErrorPanel.DoStandardErrorUnlockUI);
    }

    /// <summary>
    /// Rebuilds one row per buff each time the 3D view opens. Buffs not yet viewed show their kind
    /// marker, which flags them as new.
    /// </summary>
    private void FillBonusPanel()
    {
        bonusRoot.transform.ClearChildren();
        List<Buff> buffs = Account.Instance.character.starbaseBuffs;
        for (int i = 0; i < buffs.Count; i++)
        {
            Buff buff = buffs[i];
            GameObject item = Instantiate(this.bonusPrefab);
            item.transform.SetParent(bonusRoot.transform, false);
            bool viewed = BuffsViewed.Contains(buff.symbol);
            BonusPrefab bonusPrefab = item.GetComponent<BonusPrefab>();
            bonusPrefab.bonusTxt.text = buff.flavor;
            bonusPrefab.SetStyle(showBackOb: true, penalty: 1, isEnabled: true, showKind: !viewed);
            bonusPrefab.bonusSprite.ImageRef = buff.icon;
        }
    }

    private void UpdateBuffsViewed()
    {
        List<string> buffArr = new List<string>();
        List<Buff> buffs = Account.Instance.character.starbaseBuffs;
        for (int i = 0; i < buffs.Count; i++)
        {
            Buff buff = buffs[i];
            buffArr.Add(buff.symbol);
        }
        // Overwrites the stored list with exactly the current buff symbols, so symbols of buffs
        // that are gone drop out. Marking the cache stale makes the next read load this list.
        PlayerPrefs.SetString(StarbaseBuffKey, Json.Serialize(buffArr));
        PlayerPrefs.Save();
        _hasStaleBuffViewedList = true;
    }
}
