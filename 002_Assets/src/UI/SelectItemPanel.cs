/*
 * Lets the player pick one of the account character's items from a virtual scrolling list, with
 * this panel acting as the list's data and prefab source. Builder gathers the options, and Show
 * copies them onto the panel before calling Open, because PopulateCandidates reads those fields
 * when the list is rebuilt. The list calls Count, PrefabAt and SetItem for each visible cell, and
 * SetItem wires each cell's click to SelectItem. SelectItem stores the pick, restyles the visible
 * cells through UpdateItemSelection and reports it through the onSelected callback. An optional
 * deselect cell at index 0 shifts every item index by one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class SelectItemPanel : UIReactionRoot, VirtualList.IListSource, VirtualList.IPrefabSource
{
	public VirtualList.AbstractVirtualList itemList;
	public Button closeBtn;
	public CanvasGroup canvasGroup;

	public GameObject buttonContainer;
	public bool showButtons = true;
	public Button consumableShopButton;

	public Button deselectBtnPrefab;
	private bool _useDeselect;
	private int _itemStartIndex;
	private bool _showOverflow;

	private List<Item> _candidateItems = new List<Item>();
	private Item _selectedItem;

	private Action<Item> _onSelected;
	private Action _onClose;

	private ItemValidator _itemValidator;
	private bool _filterInvalidItems;
	private bool _canSelectSelected;
	private IComparer<Item> _itemSorter;

	public delegate bool ItemValidator(Item item);

	private void Start()
	{
		if (closeBtn != null)
		{
			closeBtn.onClick.AddListener(new UnityAction(this.OnCloseClick));
		}
	}

	public void Open(Item initialItem, bool autoSelectInitialItem)
	{
		consumableShopButton.onClick.RemoveAllListeners();
		consumableShopButton.onClick.AddListener(() => UIMgr.Instance.GotoPanel(typeof(ConsumableStorePanel)));

		if (buttonContainer != null)
		{
			buttonContainer.SetActive(false);
		}

		// Slot 0 is reserved for the deselect cell only when deselect was requested and a prefab
		// exists. With 5 candidates and deselect on, Count is 6 and list index 3 maps to candidate
		// 2.
		_itemStartIndex = _useDeselect && deselectBtnPrefab != null ? 1 : 0;

		ResetItems();

		// With no initial item, the first candidate after sorting is chosen. With no candidates,
		// SelectItem receives null, which equals the selection ResetItems just cleared, so
		// onSelected is called with null.
		if (autoSelectInitialItem)
		{
			if (initialItem == null && _candidateItems.Count > 0)
			{
				initialItem = _candidateItems[0];
			}
			SelectItem(initialItem, false);
		}

		Entered = true;
	}

	/// <summary>
	/// retainPool detaches the data source but keeps the list's cells; otherwise the list is
	/// cleared.
	/// </summary>
	public void Cleanup(bool retainPool=false)
	{
		if (retainPool)
		{
			itemList.SetSource(null);
		}
		else
		{
			itemList.Clear();
		}

		ClearSelectedItem();
	}

	public void ResetItems()
	{
		// Selection is cleared before the list is rebound, so cells bound during ListItems show no
		// stale highlight.
		ClearSelectedItem();
		PopulateCandidates();
		ListItems();
	}

    private void PopulateCandidates()
    {
		var initial = Account.Instance.character.items;

		_candidateItems.Clear();
		foreach (Item initialItem in initial)
		{
			if (!initialItem.Available && !this._showOverflow)
			{
				continue;
			}
			// The validator filters only when FilterInvalidItems was also set; otherwise it has no
			// effect here.
			if (this._filterInvalidItems && _itemValidator != null && !this._itemValidator(initialItem))
			{
				continue;
			}
			this._candidateItems.Add(initialItem);
		}
        if (_itemSorter != null)
        {
			_candidateItems.Sort(_itemSorter);
        }
    }

	private void ListItems()
    {
		itemList.SetSource(this);
		// A normalized vertical position of 1 scrolls the list to the top.
		itemList.scrollRect.verticalNormalizedPosition = 1f;
	}

	void UpdateItemDisplay(ItemDisplay display, Item item)
	{
		display.Set(item, true, null, 1);

		// Listeners are removed first so a reused cell does not keep the click handler of the item
		// it showed before.
		display.btn.onClick.RemoveAllListeners();
		if (item != null)
		{
			display.btn.onClick.AddListener(() => this.SelectItem(item, true));
		}

		// Restyles every visible cell, not just this one, so the newly bound cell also picks up
		// the current selection.
		UpdateItemSelection();
	}

	void UpdateItemSelection()
	{
		for (int i = itemList.StartIndex, to = itemList.EndIndex; i < to; ++i)
		{
			GameObject cell = itemList.GetCell(i);
			if (cell == null)
			{
				continue;
			}

			ItemDisplay display = cell.GetComponentInChildren<ItemDisplay>();
			if (display != null)
			{
				// Selection is matched by reference, and the selected cell stays clickable only
				// when CanSelectSelected was set.
				bool flag = display.source == _selectedItem;

				display.btn.interactable = _canSelectSelected || !flag;

				display.TriggerSelect(flag);
			}
		}
	}

	void SelectItem(Item item, bool playerDriven = true)
	{
		// Picking the current item again skips the restyle but still reports it to onSelected.
		if (_selectedItem == item)
		{
			if (_onSelected != null)
			{
				_onSelected((Item)item);
			}
			return;
		}

		_selectedItem = item;

		UpdateItemSelection();

		if (_onSelected != null)
		{
			_onSelected((Item)item);
		}

		if (_selectedItem == null)
		{
			ClearSelectedItem();
		}
	}

	public void OnCloseClick()
	{
		if (this._onClose != null)
		{
			this._onClose();
		}
		Entered = false;
    }

	private void ClearSelectedItem()
	{
		_selectedItem = null;
	}

	#region IListSource

	public int Count
	{
		// Candidate count plus the leading deselect slot when it is used.
		get { return _candidateItems.Count + _itemStartIndex; }
	}

	public void SetItem(GameObject view, int index)
	{
		// The deselect cell's click selects null, which clears the selection and calls onSelected
		// with null.
		if (index < _itemStartIndex)
		{
			var btn = view.GetComponent<Button>();
			btn.onClick.RemoveAllListeners();
			btn.onClick.AddListener(() => SelectItem(null));
			return;
		}

		Item data = _candidateItems[index - _itemStartIndex];
		var display = view.GetComponentInChildren<ItemDisplay>();
		UpdateItemDisplay(display, data);
	}

	public GameObject PrefabAt(int index)
	{
		// Only the deselect slot gets a dedicated prefab; item rows get null.
		return (index < _itemStartIndex ? deselectBtnPrefab.gameObject : null);
	}

	#endregion

	public static Builder Build(SelectItemPanel panel)
	{
		return new Builder(panel);
	}

	/// <summary>
	/// Fluent option holder; nothing touches the panel until Show.
	/// </summary>
	public class Builder
    {
		private Item _currentItem;
		private bool _autoSelectInitialItem;
		private bool _currentItemIsSelected;
		private bool _showCloseButton;

		private bool _useDeselect;

		private Action<Item> _onSelected;

		private ItemValidator _itemValidator;
		private bool _filterInvalidItems;
		private bool _showOverflow;
		private bool _canSelectSelected;
		private IComparer<Item> _itemSorter;
		private Action _onClose;

		private readonly SelectItemPanel _panel;

		public Builder (SelectItemPanel panel)
        {
			_panel = panel;
        }

		public Builder CurrentItem(Item crew)
        {
			_currentItem = crew;
			return this;
        }

		// auto selects the initial item
		// if no initial item is specified, invokes the onSelected event
		public Builder AutoSelectInitialItem(bool val=true)
        {
			_autoSelectInitialItem = val;
			return this;
        }

		// behaves like autoSelectInitialItem in regards to the giving item
		// but does NOT invoke the onSelected event
		public Builder CurrentItemIsSelected()
		{
			_currentItemIsSelected = true;
			return this;
		}

		// show deselect button
		public Builder UseDeselect()
        {
			_useDeselect = true;
			return this;
        }

		public Builder OnSelected(Action<Item> onSelected)
        {
			_onSelected = onSelected;
			return this;
		}

		public Builder OnClose(Action onClose)
        {
			_onClose = onClose;
			return this;
        }

		public Builder ItemValidator(ItemValidator validator)
        {
			_itemValidator = validator;
			return this;
        }

		public Builder FilterInvalidItems()
        {
			_filterInvalidItems = true;
			return this;
        }

		public Builder ItemSorter(IComparer<Item> sorter)
        {
			_itemSorter = sorter;
			return this;
        }

		public Builder ShowOverflow(bool overflow)
        {
			_showOverflow = overflow;
			return this;
		}

		public Builder ShowCloseButton()
        {
			_showCloseButton = true;
			return this;
		}

		public Builder CanSelectSelected(bool canSelect)
        {
			_canSelectSelected = canSelect;
			return this;
        }

		public void Show()
        {
			_panel._itemValidator = _itemValidator;
			_panel._filterInvalidItems = _filterInvalidItems;
			_panel._itemSorter = _itemSorter;
			
			_panel._onSelected = _onSelected;
			_panel._onClose = _onClose;

			_panel._useDeselect = _useDeselect;
			_panel._showOverflow = _showOverflow;
			_panel._canSelectSelected = _canSelectSelected;

			// The close button's visibility follows ShowCloseButton on every Show, defaulting to
			// hidden.
			if (_panel.closeBtn != null)
			{
				_panel.closeBtn.gameObject.SetActive(_showCloseButton);
			}

			_panel.Open(_currentItem, _autoSelectInitialItem);

			// Applied after Open, so the given item is marked selected without calling onSelected,
			// and it replaces any item Open auto-selected.
			if (_currentItemIsSelected)
            {
				_panel._selectedItem = _currentItem;
				_panel.UpdateItemSelection();
            }
		}
    }
}
