/*
 * Shows the character's items in a virtual list filtered by an item-type dropdown, with a detail
 * view of the selected item and a count against the item limit. Entering the panel builds the
 * dropdown once, wires the sell button and subscribes to the character's ItemsChanged event.
 * Leaving unsubscribes, removes the sell listeners and clears the list. Every refresh ends in
 * PopulateItems, which rebuilds _allItems and hands the panel to the virtual list as its source;
 * the list then reads Count and calls SetItem for each row. Buff items are never listed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using VirtualList;
using TMPro;

public class ItemsInventoryPanel : UIPanel, IListSource
{
    [Serializable]
    public class ItemFilter
    {
        public ItemType[] types;
        public Toggle toggle;
    }

    [Serializable]
    public class UIElements
    {
        public Button closeButton;
        public Color excessColor;
        public Color defaultColor;

        public TextMeshProUGUI currentTotalAmount;
        public TextMeshProUGUI maxTotalAmount;

        public ItemDisplay selectedItem;
        public Dropdown filterDropDown;
        public Button sellButton;

        public AbstractVirtualList itemList;
    }

    public UIElements ui;
	
    /// <summary>
    /// Active filter; ItemType.None, the default, means no filter. Only ShowItemsOfType sets it.
    /// </summary>
    private ItemType _itemType;
    /// <summary>
    /// Filtered copy of the character's items that backs the virtual list; every PopulateItems call
    /// rebuilds it and OnExit empties it.
    /// </summary>
    private List<Item> _allItems = new List<Item>();
    public List<Item> AllItems { get { return _allItems; } }
    private Item _selectedItem;

    /// <summary>
    /// Dropdown labels as localization keys, in the order the switch in ShowItemsOfType expects:
    /// position 0 is no filter and positions 1 to 10 match cases 1 to 10. The "ShuttleModification"
    /// key is at position 6, which the switch maps to ItemType.ShuttleConsumable.
    /// </summary>
    private static readonly string[] sDropdownKeys = new[] { "FilterNone", ItemType.Equipment.ToString(), ItemType.CrewExperienceTraining.ToString(), ItemType.ShuttleToken.ToString(), ItemType.Component.ToString(), ItemType.ShipSchematic.ToString(), "ShuttleModification", ItemType.ReplicatorRation.ToString(), ItemType.HonorableCitation.ToString(), ItemType.StarbaseComponent.ToString(), ItemType.VoyageConsumable.ToString() };

    /// <summary>
    /// Guards InitDropdown so the options are built on the first entry only and kept for later
    /// entries.
    /// </summary>
    private bool _dropdownInitialized;
	
    public override UIMgr.LayerNames Layer { get { return UIMgr.LayerNames.Fullscreen; } }

    private void Start()
    {
        ui.closeButton.onClick.AddListener(Close);
        // The lambda ignores its argument and rereads the dropdown's value, which holds the same
        // index.
        ui.filterDropDown.onValueChanged.AddListener((int a) => { ShowItemsOfType(ui.filterDropDown.value); });
    }

    protected override void OnEnter()
    {
        InitDropdown();

        if (ui.sellButton != null)
        {
            // Selling is offered only when itemGodMode is nonzero.
            ui.sellButton.gameObject.SetActive(!(Account.Instance.character.itemGodMode==0));
            // Added on every entry; OnExit removes all listeners so SellItem does not stack up
            // across visits.
            ui.sellButton.onClick.AddListener(SellItem);
        }

        // With no item list the counter shows zero and the list stays as OnExit cleared it.
        if (Account.Instance.character.items != null)
        {
            ui.currentTotalAmount.text = Account.Instance.character.items.Count.ToString();
            ui.maxTotalAmount.text = "/" + Account.Instance.character.itemLimit;
            PopulateItems();
        }
        else
        {
            ui.currentTotalAmount.text = "0";
            ui.maxTotalAmount.text = "/" + Account.Instance.character.itemLimit;
        }
        // Subscribed after the first fill, so later changes refresh the counts and the list while
        // the panel is open.
        Account.Instance.character.ItemsChanged += OnItemsChanged;
    }

    protected override void OnExit()
    {
        Account.Instance.character.ItemsChanged -= OnItemsChanged;
        _allItems.Clear();
        ui.itemList.Clear();

        if (ui.sellButton != null)
        {
            ui.sellButton.onClick.RemoveAllListeners();
        }
    }

    private void OnItemsChanged()
    {
        ui.currentTotalAmount.text = Account.Instance.character.items.Count.ToString();
        ui.maxTotalAmount.text = "/" + Account.Instance.character.itemLimit;
        PopulateItems();
    }

    private void InitDropdown()
    {
        if(_dropdownInitialized)
            return;

        _dropdownInitialized = true;

        var options = new List<Dropdown.OptionData>(sDropdownKeys.Length);

        for(var i = 0; i < sDropdownKeys.Length; i++)
        {
            // StarbaseComponent is added only when starbases are enabled, and every other key is
            // always added. Leaving it out moves the later options up by one, which
            // ShowItemsOfType corrects for.
            if ((sDropdownKeys[i] != ItemType.StarbaseComponent.ToString()) || ((sDropdownKeys[i] == ItemType.StarbaseComponent.ToString()) && Account.Instance.environment.starbaseEnabled == true))
            {
                options.Add(new Dropdown.OptionData(LanguageManager.Get(sDropdownKeys[i])));
            }
        }
        ui.filterDropDown.options = options;
    }

    public int Count { get { return _allItems.Count; } }

    /// <summary>
    /// Virtual list callback: fills a row view from _allItems at the given index, and a click on
    /// the row selects that item.
    /// </summary>
    public void SetItem(GameObject view, int index)
    {
        Item item = _allItems[index];
        ItemDisplay display = view.GetComponent<ItemDisplay>();
        display.Set(item, false, delegate {
            SelectItem(item, display);
        }, 1);
    }

    private void PopulateItems()
    {
        // Selection is reset before refilling so it never points at an item the new filter leaves
        // out.
        _selectedItem = null;
        _allItems.Clear();

        if (_itemType == ItemType.None)
        {
            // No filter, add everything except buffs.
            for (int i = 0; i < Account.Instance.character.items.Count; i++)
            {
                if(Account.Instance.character.items[i].Type != ItemType.Buff)
                    _allItems.Add(Account.Instance.character.items[i]);
            }
        }
        else
        {
            for (int i = 0; i < Account.Instance.character.items.Count; i++)
            {
                Item item = Account.Instance.character.items[i];
                // Because of the Buff check, a Buff filter gives an empty list.
                if (_itemType == item.Type && _itemType != ItemType.Buff)
                {
                    _allItems.Add(item);
                }
            }
        }

        ui.itemList.SetSource(this);
        if (_allItems.Count > 0)
        {
            // The first item goes to the detail view directly, not through SelectItem, so the
            // symbol check there does not run for it.
            _selectedItem = _allItems[0];
            ui.selectedItem.Set(_allItems[0], true);
        }
    }

    private void SelectItem(Item item, ItemDisplay itemView)
    {
        // Clicking the item that is already selected does nothing, so the popup does not open
        // again.
        if(_selectedItem == item)
            return;

        _selectedItem = item;
        if(_selectedItem == null)
            return;

        ui.selectedItem.Set(_selectedItem, true);

        // Selecting an item with this symbol also asks for confirmation; confirming closes this
        // panel and goes to TheGameLauncherPanel.
        if (item.symbol == "the_game_compon")
        {
            BuildTheGamePopUp();
        }
    }

    private void BuildTheGamePopUp()
    {
        ConfirmationPopupPanel.Build().TTitle("TheGameOpen").TMessage("TheGameRelax").UseBigConfirm(true).OnConfirm(TheGameConfirm).Show();
    }

    private void TheGameConfirm()
    {
        Close();
        UIMgr.Instance.GotoPanel(typeof(TheGameLauncherPanel));
    }

    private void ShowItemsOfType(int index)
    {
        // Without starbases the StarbaseComponent option is missing, so indexes from 9 up are
        // moved by one: dropdown index 9, the last option, becomes 10 and hits the
        // VoyageConsumable case. Index 0 and any out-of-range value fall to default and clear the
        // filter.
        if (index >= 9 && !Account.Instance.environment.starbaseEnabled)
            index++;

        switch (index)
        {
            case 1:
                _itemType = ItemType.Equipment;
                break;
            case 2:
                _itemType = ItemType.CrewExperienceTraining;
                break;
            case 3:
                _itemType = ItemType.ShuttleToken;
                break;
            case 4:
                _itemType = ItemType.Component;
                break;
            case 5:
                _itemType = ItemType.ShipSchematic;
                break;
            case 6:
                _itemType = ItemType.ShuttleConsumable;
                break;
            case 7:
                _itemType = ItemType.ReplicatorRation;
                break;
            case 8:
                _itemType = ItemType.HonorableCitation;
                break;
            case 9:
                _itemType = ItemType.StarbaseComponent;
                break;
            case 10:
                _itemType = ItemType.VoyageConsumable;
                break;
            default:
                _itemType = ItemType.None;
                break;
        }
        PopulateItems();
    }

    private void SellItem()
    {
        // Does nothing when the list was empty, since nothing is selected then.
        if (_selectedItem != null)
        {
            _selectedItem.Sell();
        }
    }
}
