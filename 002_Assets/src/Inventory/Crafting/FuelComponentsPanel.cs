/*
 * Lists the inventory items that can fuel replication in a virtual grid, with a type dropdown as a
 * filter. Start creates the lists and builds the dropdown options: index 0 means no filter, and
 * each later index maps through itemTypesInDropDown. Open wires the dropdown, copies eligible
 * items into FuelComponentsInventory and calls Refresh. Refresh filters by type and positive
 * quantity, sorts, and hands this panel to the grid as its source, which then reads Count and
 * calls SetItem per row. Clicking a row passes the component and a quantity to
 * OnFuelComponentClicked unless the tank is full, and Close empties the lists and unhooks the
 * dropdown.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class FuelComponentsPanel : MonoBehaviour, VirtualList.IListSource
{
	/// <summary>
	/// Yes/no callback; it is used as the IsFuelTankFull check.
	/// </summary>
	public delegate bool Conditional();

	public TMPro.TextMeshProUGUI FuelComponentsTitleText;
	public TMPro.TextMeshProUGUI ReplicatorInstructionsText;

	public ScrollRect ItemInventoryScrollRect;
	public VirtualList.VirtualGridList ItemInventoryGridList;
	public Dropdown ItemInventoryDropdown;
	public TMPro.TextMeshProUGUI ItemAmountText;
	public TMPro.TextMeshProUGUI ItemMaxAmountText;

	/// <summary>
	/// Receives the clicked component and the chosen quantity; clicks are ignored while this or
	/// IsFuelTankFull is unset.
	/// </summary>
	public System.Action<object, int> OnFuelComponentClicked;
	public Conditional IsFuelTankFull;

	/// <summary>
	/// Every eligible item from the character's inventory with its quantity; Populate fills it.
	/// </summary>
	private List<FuelComponentDisplay> FuelComponentsInventory;
	/// <summary>
	/// Filtered and sorted subset shown by the grid; its index matches the grid row index.
	/// </summary>
	private List<FuelComponentDisplay> FuelComponentsForDisplay;
	private ItemType ItemTypeFilter;
	private ItemType[] itemTypesInDropDown;

	public void Start()
	{
		FuelComponentsInventory = new List<FuelComponentDisplay>();
		FuelComponentsForDisplay = new List<FuelComponentDisplay>();

		List<string> itemTypeFilters = new List<string>();
		itemTypeFilters.Add(LanguageManager.Get("FilterNone"));

		ConfigFromServer.ReplicatorConfig replicatorCfg = ConfigFromServer.Instance.replicatorConfig;

		ItemType[] itemTypes = (ItemType[])System.Enum.GetValues(typeof(ItemType));
		int i = 0;
		// Dropdown option index i maps to itemTypesInDropDown[i], with slot 0 paired with the
		// "FilterNone" label. For example, if two types A and B pass IsFuel, the options are
		// [none, A, B] and slots 1 and 2 hold A and B.
		itemTypesInDropDown = new ItemType[itemTypes.Length];
		itemTypesInDropDown[0] = ItemType.None;
		for (int index = 0; index < itemTypes.Length; index += 1)
		{
			ItemType itemType = itemTypes[index];
			// Starbase components get no filter option while starbases are disabled.
			if (!Account.Instance.environment.starbaseEnabled && itemType == ItemType.StarbaseComponent) { continue; } // skip it if bases are disabled

			if (replicatorCfg.IsFuel(itemType))
			{
				string itemLabel = LanguageManager.Get(itemType.ToString());
				itemTypeFilters.Add(itemLabel);

				// Pre-increment keeps each type at the same index as its label in the options
				// list.
				itemTypesInDropDown[++i] = itemType;
			}
		}

		ItemInventoryDropdown.AddOptions(itemTypeFilters);

	}

	public void Open()
	{

		ItemInventoryDropdown.onValueChanged.AddListener(ShowItemsOfType);
		FuelComponentsTitleText.text = LanguageManager.Get("FuelComponentTitle");
		ReplicatorInstructionsText.text = LanguageManager.Get("ReplicatorInstructions");


		// Start must have run first so the lists exist. Populate appends, so Close is needed
		// between opens to avoid duplicate entries.
		Populate();
		Refresh();
	}

	public void Close()
	{
		FuelComponentsInventory.Clear();
		FuelComponentsForDisplay.Clear();
		ItemInventoryGridList.Clear();
		ItemInventoryDropdown.onValueChanged.RemoveAllListeners();
	}

	private void ShowItemsOfType(int index)
	{
		ItemTypeFilter = itemTypesInDropDown[index];
		Refresh();
	}

	private void Populate()
	{
		for (int ix = 0; ix < Account.Instance.character.items.Count; ix += 1)
		{	
			Item item = Account.Instance.character.items[ix];

			// Applies the same eligibility and starbase checks that Start uses for the dropdown,
			// here per item.
			if (!ConfigFromServer.Instance.replicatorConfig.CanFuelReplication(item)) { continue; }
			if (!Account.Instance.environment.starbaseEnabled && item.Type == ItemType.StarbaseComponent) { continue; } // skip it if bases are disabled

			FuelComponentsInventory.Add(new FuelComponentDisplay(item, item.Quantity));
		}
	}

	// also used for filtering inventoryItems list by item type
	public void Refresh()
	{
		// clear list
		FuelComponentsForDisplay.Clear();

		for (int ix = 0; ix < FuelComponentsInventory.Count; ix += 1)
		{
			FuelComponentDisplay fuelComponent = FuelComponentsInventory[ix];

			// has item type filter been selected
			if (ItemTypeFilter != ItemType.None && ItemTypeFilter != fuelComponent.Item.Type) { continue; } // doesn't show in list

			// does item pass quantity test?
			if (fuelComponent.InventoryQuantity > 0)
			{
				// Zero-quantity entries stay in the inventory list but drop out of the display.
				FuelComponentsForDisplay.Add(FuelComponentsInventory[ix]);
			}
		}

		// Orders by the replicator config's fuel comparison, and by item name when fuel values
		// tie.
		FuelComponentsForDisplay.Sort(HasLesserFuelValue);

		// Setting the source again makes the grid re-read Count and rows after every filter or
		// quantity change.
		ItemInventoryGridList.SetSource(this);
	}

	private int HasLesserFuelValue(FuelComponentDisplay x, FuelComponentDisplay y)
	{
		int valueCompare = ConfigFromServer.Instance.replicatorConfig.HasLesserFuelValue(x.Item, y.Item);
		return valueCompare != 0 ? valueCompare : x.Item.Name.CompareTo(y.Item.Name);
	}

	/// <summary>
	/// Ignores targets that aren't a FuelComponentDisplay; otherwise it changes that component's
	/// quantity through DecreaseFuelTankQuantity and redraws the grid.
	/// </summary>
	public void AddItemToInventory(object target, int quantity)
	{
		FuelComponentDisplay fuelComponent = target as FuelComponentDisplay;
		if (fuelComponent == null) { return; }

		fuelComponent.DecreaseFuelTankQuantity(quantity);
		Refresh();
	}

	public void SetItem(GameObject view, int index)
	{
		FuelComponentDisplay fuelComponent = FuelComponentsForDisplay[index];
		ItemDisplay itemDisplay = view.GetComponent<ItemDisplay>();
		itemDisplay.Set(fuelComponent.Item, fuelComponent.InventoryQuantity, UIConfig.UIColor.White, null, false, () =>
		{
			if (OnFuelComponentClicked != null && IsFuelTankFull != null)
			{
				if (IsFuelTankFull())
				{
					return;
				}

				// A single unit is sent straight away. Larger stacks open a popup to pick 1 to
				// InventoryQuantity, which forwards the pick to OnFuelComponentClicked and
				// refreshes when it finishes.
				if (fuelComponent.InventoryQuantity == 1)
				{
					OnFuelComponentClicked(fuelComponent, 1);
					Refresh();
				}
				else
				{
					AddMultiplePopupPanel.Build()
					.TTitle("FuelComponentAddTitle")
					.TMessage("FuelComponentAddBody")
					.Item(fuelComponent.Item)
					.Range(1, fuelComponent.InventoryQuantity)
					.Target(fuelComponent)
					.OnConfirm(OnFuelComponentClicked)
					.OnFinalize(Refresh)
					.Show();
				}
			}
		});
	}

	/// <summary>
	/// Row count the virtual grid asks for; it equals the size of the filtered display list.
	/// </summary>
	public int Count
	{
		get
		{
			return FuelComponentsForDisplay.Count;
		}
	}
}
