/*
 * Runs a two-step donation popup for one starbase room, opened through Show, which calls Set
 * before Open so that OnEnter can read the room. Step one lists the room's donation options as
 * item rows. Picking a row moves to step two, where a slider sets the amount. Donate sends that
 * amount and locks the UI. On success the popup closes, an effect plays over the matching items in
 * the room, and the main panel that opened it is told to refresh.
 */
using Assets.AlvaTra.Scripts.UI.Messages;
using UnityEngine;
using UnityEngine.UI;

public class StarbaseDonationPanel : UIPanel
{
    public Button closeBtn;
    public Button backBtn;
    public WebSprite roomSprite;
    public TMPro.TextMeshProUGUI headerText;
    public GameObject donationFX;

    [Header("Step 1")] 
    public GameObject step1;
    public GameObject donationItemRoot;
    public GameObject starbaseDonationItemPrefab;

    [Header("Step 2")] 
    public GameObject step2;
    public TMPro.TextMeshProUGUI donationRemainingTxt;
    public Slider donationSlider;
    public TMPro.TextMeshProUGUI currentDonationTxt;
    public TMPro.TextMeshProUGUI minDonationTxt;
    public TMPro.TextMeshProUGUI maxDonationTxt;
    public Button DontateBtn;
    public Button GetBtn;
    public StarbaseDonationItemPrefab selectedDonationItem;
    private StarbaseRoom _room;
    private int lastDonatedItemID;
    private StarbaseMainPanel _starbaseMainPanel;
    public override UIMgr.LayerNames Layer { get { return UIMgr.LayerNames.Popup; } }

    private StarbaseMainPanel StarbaseMainPanel { get { return _starbaseMainPanel; } }

    public static void Show(StarbaseRoom room, StarbaseMainPanel starbasePanel)
    {
        UIMgr.Instance.EnsurePanel<StarbaseDonationPanel>(panel =>
        {
            panel.Set(room, starbasePanel);
            panel.Open();
        });
    }

    private void Donate(int itemId)
    {
        // The server receives the slider value cast to int. The slider's maximum comes from
        // DonationStepTwo.
        StarbaseMessages.Donate(_room.Id, itemId, (int)donationSlider.value,
            OnDonationSuccess,
            ErrorPanel.DoStandardErrorUnlockUI);
        // The success callback clears this lock.
        UIMgr.Instance.IsUILocked = true;
        // OnDonationSuccess reads this id to find which room items get the effect.
        lastDonatedItemID = itemId;
    }

    private void OnDonationSuccess(NetMsg.Response response)
    {
        Close();
        UIMgr.Instance.IsUILocked = false;
        // Plays the effect once for each room item that is non-null, active and holds the donated
        // id, placed at that item's image.
        for (int i = 0; i < _room.donationItems.Length; i++)
        {
            if (_room.donationItems[i] != null && _room.donationItems[i].gameObject.activeSelf &&
                _room.donationItems[i].DonationItem.id == lastDonatedItemID)
            {
                Instantiate(donationFX, _room.donationItems[i].imageSprite.transform.position, Quaternion.identity);
            }
        }
        // The parameterless overload refreshes without re-sorting, so the main panel's room order
        // stays as it was.
        StarbaseMainPanel.RefreshStarbaseData();
    }

    private void SetDonationText(float value)
    {
        currentDonationTxt.text = value.ToString();
    }

    private void Set(StarbaseRoom room, StarbaseMainPanel panel)
    {
        // Removes rows built for an earlier room before this one is stored.
        Reset();
        _room = room;
        _starbaseMainPanel = panel;
        headerText.text = _room._roomData.Name;
    }

    protected override void OnEnter()
    {
        closeBtn.onClick.AddListener((() =>
         {
             Close();
         }));

        donationSlider.onValueChanged.AddListener(SetDonationText);
        backBtn.onClick.AddListener(DonationStepOne);
        donationRemainingTxt.text = Account.Instance.character.Starbase.DonationsRemaining.ToString();
        roomSprite.ImageRef = _room._roomData.Background;
        DonationStepOne();
        SetDonationItems();
    }

    private void SetDonationItems()
    {
        // Builds one row per donation option. Each row shows the fleet item whose symbol matches
        // the option.
        for (int i = 0; i < _room.DonationOptions.Count; i++)
        {
            GameObject obj = Instantiate(starbaseDonationItemPrefab);
            obj.transform.SetParent(donationItemRoot.transform, false);
            StarbaseDonationItemPrefab donationItem = obj.GetComponent<StarbaseDonationItemPrefab>();
            Item fleetItem = Account.Instance.character.Starbase
                .FleetItems.Find(x => x.symbol == _room.DonationOptions[i].ItemSymbol);
            donationItem.SetItem(fleetItem);
            donationItem.GetComponent<ItemDisplay>().Set(fleetItem);
            // The shown progress is capped at the requirement. For example, 120 of 100 displays as
            // "100/100".
            donationItem.donationQtyTxt.text = string.Format("{0}/{1}",
                Mathf.Clamp(_room.DonationOptions[i].CurrentPoints, 0, _room.DonationOptions[i].TotalRequired),
                _room.DonationOptions[i].TotalRequired);
            // Donated holds the points still needed, not the points given. For example, 100
            // required with 30 current gives 70. Step two uses it as the item's cap.
            donationItem.Donated = _room.DonationOptions[i].TotalRequired - _room.DonationOptions[i].CurrentPoints;
            // Fill fraction, clamped to 0–1. For example, 30/100 gives 0.3.
            donationItem.donationSlider.SetValue(Mathf.Clamp(
                (float)_room.DonationOptions[i].CurrentPoints / _room.DonationOptions[i].TotalRequired, 0f, 1f));
            // A row is complete, selectable (if any of the item is in inventory), or disabled.
            if (_room.DonationOptions[i].CurrentPoints >= _room.DonationOptions[i].TotalRequired)
            {
                donationItem.completedOb.SetActive(true);
                donationItem.selectBtn.gameObject.SetActive(false);
            }
            else if (Item.InventoryCount((int)donationItem.DonationItem.id) > 0)
            {
                donationItem.selectBtn.interactable = true;
                // Clears old listeners so that one click opens step two only once.
                donationItem.selectBtn.onClick.RemoveAllListeners();
                donationItem.selectBtn.onClick.AddListener((() =>
                {
                    DonationStepTwo(donationItem);
                }));
            }
            else
            {
                donationItem.selectBtn.interactable = false;
            }
        }
    }

    private void DonationStepOne()
    {
        step1.SetActive(true);
        backBtn.gameObject.SetActive(false);
        step2.SetActive(false);
    }

    private void DonationStepTwo(StarbaseDonationItemPrefab donationItem)
    {
        selectedDonationItem.Set(donationItem);
        // Each selection starts at 1. The slider then gets its new maxValue.
        donationSlider.value = 1f;
        currentDonationTxt.text = donationSlider.value.ToString();
        int ownedQty;
        // The owned amount is parsed from the row's label. If parsing fails, ownedQty is 0, which
        // makes the maximum 0.
        int.TryParse(donationItem.ownedQtyTxt.text, out ownedQty);
        int donationsRemaining = Account.Instance.character.Starbase.DonationsRemaining;
        var itemRemainingDonations = donationItem.Donated;
        // The cap is the smallest of three limits. For example, owning 5 with 3 daily donations
        // left and 70 points still needed gives a maximum of 3.
        var max = Mathf.Min(ownedQty, donationsRemaining, itemRemainingDonations);
        donationSlider.maxValue = max;
        maxDonationTxt.text = max.ToString();
        // Replaces the previous binding so the button donates only the most recently selected
        // item.
        DontateBtn.onClick.RemoveAllListeners();
        DontateBtn.onClick.AddListener((() =>
        {
            Donate((int)donationItem.DonationItem.id);
        }));
        step1.SetActive(false);
        step2.SetActive(true);
        backBtn.gameObject.SetActive(true);
    }

    protected override void OnExit()
    {
        DontateBtn.onClick.RemoveAllListeners();
        backBtn.onClick.RemoveAllListeners();
        Reset();
    }

    private void Reset()
    {
        // Destroys the rows made by SetDonationItems. Set and OnExit both call this.
        donationItemRoot.transform.ClearChildren();
    }
}
