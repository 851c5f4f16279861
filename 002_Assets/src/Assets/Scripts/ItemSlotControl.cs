/*
 * A slot that holds one item of a configured type. Clicking the slot or its item opens a
 * SelectItemPanel filtered to items of that type with quantity above zero. A choice fills the slot
 * and closes the panel, and the unequip button empties the slot. Every change raises
 * OnItemChanged, including a null selection.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ItemSlotControl : MonoBehaviour
{
	public ItemType itemType = ItemType.ShuttleConsumable;
	public Button btn;
	public Button unequipBtn;
	public ItemDisplay itemDisplay;
	public CanvasGroup addItemGroup;
	public SelectItemPanel selectItemPanel;

	public event Action<Item> OnItemChanged;
	public event Action OnSelectPanelOpened;

	private Item _selectedItem;
	private bool _listening;

	private void Awake()
	{
		Listen();
	}

	public Item GetSelectedItem()
	{
		return _selectedItem;
	}

	public void SetSelectedItem(Item item)
	{
		// Listening here as well means the buttons work even if the slot is filled before Awake
		// has run.
		Listen();
		_selectedItem = item;
		if (itemDisplay != null)
		{
			itemDisplay.gameObject.SetActive(item != null);
			if (item != null)
			{
				// The displayed item's click reopens the selection panel.
				itemDisplay.Set(item, false, OnSlotClick);
			}
		}
		if (addItemGroup != null)
		{
			// The add-item prompt shows only while the slot is empty.
			addItemGroup.SetVisible(item == null);
		}
		if (unequipBtn != null)
		{
			unequipBtn.gameObject.SetActive(item != null);
		}
		if (OnItemChanged != null)
		{
			OnItemChanged(item);
		}
	}

	public void OnSlotClick()
	{
		SelectItemPanel.Build(selectItemPanel)
			.CurrentItem(_selectedItem)
			.CurrentItemIsSelected()
			.ItemValidator(IsValidItem)
			.FilterInvalidItems()
			.OnSelected(OnItemSelected)
			.ShowCloseButton()
			.Show();
		if (OnSelectPanelOpened != null)
		{
			OnSelectPanelOpened();
		}
	}

	public void OnUnequipClick()
	{
		SetSelectedItem(null);
	}

	private bool IsValidItem(Item item)
	{
		return item != null && item.Type == itemType && item.Quantity > 0;
	}

	private void OnItemSelected(Item item)
	{
		SetSelectedItem(item);
		selectItemPanel.OnCloseClick();
	}

	private void Listen()
	{
		if (_listening)
		{
			return;
		}
		// The flag keeps a second call from adding each button listener twice.
		_listening = true;
		if (btn != null)
		{
			btn.onClick.AddListener(OnSlotClick);
		}
		if (unequipBtn != null)
		{
			unequipBtn.onClick.AddListener(OnUnequipClick);
		}
	}
}
