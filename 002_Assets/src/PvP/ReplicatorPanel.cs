/*
 * Full-screen replicator screen that links a fuel-components panel with a fuel-tank panel for a
 * target equipment archetype, then returns to a saved quest context when closed or when
 * replication finishes. OnEnter connects the two sub-panels so clicks move items between them, and
 * OnExit disconnects them and clears the target and context. CheckIfReplicationAllowed is a gate
 * to call first: when today's uses are maxed, it shows a limit popup and returns false.
 * FuelComponentDisplay tracks how many of one item sit in inventory versus the tank.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ReplicatorPanel : UIPanel
{
    public Button closeBtn;
	public TopHudBar topHudBar;

	public FuelComponentsPanel FuelComponentsPanel;
	public FuelTankPanel FuelTankPanel;

    private EquipmentArchetype replicatorTargetArchetype;
	private QuestContext _context;

	public override UIMgr.LayerNames Layer
	{
		get { return UIMgr.LayerNames.Fullscreen; }
	}

	private void Start()
    {
        closeBtn.onClick.AddListener(ReturnToSource);
		FuelTankPanel.onReplicationComplete = ReturnToSource;
	}

	public static bool CheckIfReplicationAllowed(Action onExit)
	{
		var accountRef = Account.Instance;
		// Below the daily limit, replication is allowed and no popup appears.
		if (!accountRef.HasMaxedOutReplicatorUsage()) { return true; }

		var vipRef = ConfigFromServer.Instance.vip;
		// If the VIP level can still rise, the popup offers the VIP panel, and onExit runs only
		// when that offer is confirmed.
		if (!vipRef.VipIsMaxedOut())
		{
			Action gotoVip = () =>
			{
				UIMgr.Instance.GotoPanel(typeof(VipPanel));
				if (onExit != null) { onExit();  }
			};

			ConfirmationPopupPanel.Build()
				.TTitle("ReplicatorLimitPopupWarningTitle")
				.TMessage("ReplicatorLimitPopupWarningBody", accountRef.replicatorUsesToday, accountRef.replicatorLimit)
				.CancelText(LanguageManager.Get("ReplicatorLimitPopupWarningCancel"))
				.ConfirmText(LanguageManager.Get("ReplicatorLimitPopupWarningConfirm"))
				.OnConfirm(gotoVip).Show();
		}
		else
		{
			ConfirmationPopupPanel.Build()
				.TTitle("ReplicatorLimitPopupWarningTitle")
				.TMessage(
					"ReplicatorLimitPopupWarningBodyMax",
					accountRef.replicatorUsesToday,
					accountRef.replicatorLimit,
					accountRef.vipLevel)
				.ConfirmText(LanguageManager.Get("Understood"))
				.UseBigConfirm(true)
				.Show();
		}

		return false;
	}

    public static void Open(EquipmentArchetype archetype, QuestContext context)
    {
        UIMgr.Instance.EnsurePanel<ReplicatorPanel>(
            (panel) =>
            {
                panel.replicatorTargetArchetype = archetype;
				panel._context = context;
                panel.Open();
            });
    }

    protected override void OnEnter()
    {
        base.OnEnter();
		topHudBar.Open(true);

		FuelComponentsPanel.Open();
		FuelTankPanel.Open(replicatorTargetArchetype);

		// Component clicks add to the tank, tank clicks return items to inventory, and the
		// components panel asks the tank whether it is full.
		FuelComponentsPanel.OnFuelComponentClicked += FuelTankPanel.AddItemToFuelTank;
	    FuelComponentsPanel.IsFuelTankFull = FuelTankPanel.FuelTankIsFull;
		FuelTankPanel.OnFuelTankComponentClicked += FuelComponentsPanel.AddItemToInventory;
    }

    protected override void OnExit()
    {
        base.OnExit();
        replicatorTargetArchetype = null;
		_context = null;
		FuelComponentsPanel.OnFuelComponentClicked -= FuelTankPanel.AddItemToFuelTank;
		FuelComponentsPanel.IsFuelTankFull = null;
		FuelTankPanel.OnFuelTankComponentClicked -= FuelComponentsPanel.AddItemToInventory;
		FuelComponentsPanel.Close();
		FuelTankPanel.Close();
    }

    private void ReturnToSource()
    {
		// Does nothing unless the panel is entered, so a second trigger after closing has no
		// effect.
		if (!Entered) { return; }
	    // Copied before Close because OnExit sets _context to null.
	    var context = _context;
        Close();

		if (context != null) { context.Resume(); }
    }
}

public class FuelComponentDisplay
{
	public Item Item { get; private set; }
	public int InventoryQuantity { get; private set; }
	public int FuelTankQuantity { get; private set; }

	public FuelComponentDisplay(Item item, int quantity)
	{
		Item = item;
		InventoryQuantity = quantity;
		FuelTankQuantity = 0;
	}

	public void IncreaseFuelTankQuantity(int quantity = 1)
	{
		// Refuses moves that would put more in the tank than the item's quantity: with Quantity 3
		// and 2 already in the tank, adding 1 succeeds and the next add is ignored.
		if (Item.Quantity >= FuelTankQuantity + quantity)
		{
			InventoryQuantity -= quantity;
			FuelTankQuantity += quantity;
		}
	}

	public void DecreaseFuelTankQuantity(int quantity = 1)
	{
		FuelTankQuantity -= quantity;
		if (FuelTankQuantity < 0) { FuelTankQuantity = 0; }

		// The tank count stops at 0, and the inventory count is kept within 0..Item.Quantity.
		InventoryQuantity = Mathf.Clamp(InventoryQuantity + quantity, 0, Item.Quantity);
	}
}
