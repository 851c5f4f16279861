/*
 * Keeps a list of preview entries that combines the character's owned ships with schematics
 * fetched from the server, and decides one action for each entry. The single instance is created
 * lazily and requests the schematic list on first access. The response stores the array and runs
 * RefreshPreviewEntries, which also runs whenever the character's current ship changes. Each
 * refresh rebuilds the entry list, recounts readyToBuildCount and raises BuildableShipsChanged.
 * Until the first response arrives, GetShipPreviewEntries returns null.
 */
using System.Collections.Generic;
using UnityEngine;


public class ShipSchematicManager
{
	public event System.Action BuildableShipsChanged;
	
	private ShipSchematicInfo[] _schematics;
	private List<ShipPreviewEntry> _shipPreviewEntries;
	public int readyToBuildCount;
	
	private static ShipSchematicManager _instance;
	
	public static ShipSchematicManager instance 
	{
		get 
		{
			if(_instance == null)
			{
				_instance = new ShipSchematicManager();
			}
			return _instance;
		}
	}
	
	/// <summary>
	/// The request is sent before the ship-change handler is attached; any refresh before the
	/// response arrives does nothing because _schematics is still null.
	/// </summary>
	private ShipSchematicManager()
	{
		_schematics = null;
		_shipPreviewEntries = null;
		readyToBuildCount = 0;
		RequestSchematicsAndRefreshPreviewEntries();
		Account.Instance.character.CurrentShipChanged += OnCurrentShipChanged;
	}
	
	~ShipSchematicManager()
	{
		Account.Instance.character.CurrentShipChanged -= OnCurrentShipChanged;		
	}
	
	public List<ShipPreviewEntry> GetShipPreviewEntries() { return _shipPreviewEntries; }
	
	public void RequestSchematicsAndRefreshPreviewEntries()
	{
		ShipSchematicMessages.List(HandleSchematicsResponse, ErrorPanel.DoStandardError);
	}
	
	public void HandleSchematicsResponse(NetMsg.Response response)
	{
		ShipSchematicsResponse res = new ShipSchematicsResponse();
		response.DeserializeInto(res);
		
		_schematics = res.schematics;
		RefreshPreviewEntries();
	}
	
	public void RefreshPreviewEntries()
	{
		// With no schematics yet, no entries are built and the event is not raised, so callers
		// still see the previous list.
		if(_schematics == null)
		{
			return;
		}
		
		Character character = Account.Instance.character;
		List<Ship> characterShips = character.ships;
		
		_shipPreviewEntries = new List<ShipPreviewEntry>();
		
		// First, add the ships the character has
		ShipPreviewEntry entry;
		// Owned ships are listed first, each wrapped in a new ShipSchematicInfo whose cost is the
		// schematic cost of the ship's next level.
		for(int i = 0; i < characterShips.Count; i++)
		{
			ShipSchematicInfo info = new ShipSchematicInfo();
			info.id = characterShips[i].schematicId;
			info.icon = characterShips[i].schematicIcon;
			info.cost = characterShips[i].schematicCostForNextLevel;
			info.ship = characterShips[i];
			entry = new ShipPreviewEntry();
			entry.info = info;
			entry.characterShip = characterShips[i];
			entry.count = character.GetItemCount(characterShips[i].schematicId);
			_shipPreviewEntries.Add(entry);
		}
		
		// Now add preview entries for an ship schematics the character doesn't already have
		for(int i = 0; i < _schematics.Length; i++)
		{
			ShipSchematicInfo info = _schematics[i];
			// A schematic is skipped when the character already has a ship of its archetype, so
			// owned archetypes are not listed twice.
			Ship shipForSchematic = character.FindShipByArchetypeId(info.ship.archetype_id);
			if(shipForSchematic != null)
			{
				continue;
			}
			entry = new ShipPreviewEntry();
			entry.info = _schematics[i];
			// shipForSchematic is always null at this point, so unowned entries carry no ship.
			entry.characterShip = shipForSchematic;
			entry.count = character.GetItemCount(info.id);
			_shipPreviewEntries.Add(entry);
		}
		
		// Owned entries come first in the list and each one sets this flag before it is read;
		// unowned entries never read it.
		bool itemEquippedInCurrentCategory = false;
		readyToBuildCount = 0;
		foreach(ShipPreviewEntry c in _shipPreviewEntries)
		{
			ShipSchematicInfo info = c.info;
			int count = c.count;
			Ship shipInfo = c.characterShip;
			
			if(info == null)
			{
				continue;
			}
			
			if(shipInfo != null)
			{
				itemEquippedInCurrentCategory = shipInfo.id == Account.Instance.character.currentShipId;
			}
			int cost = info.cost;
			
			// For an unowned entry, BUILD needs a positive cost and enough schematics, as with
			// cost 10 and count 12; otherwise the action is GET_SCHEMATIC.
			if(shipInfo == null)
			{
				if(cost > 0 && count >= cost)
				{
					c.currentAction = ShipPreviewAction.BUILD;
				}
				else
				{
					c.currentAction = ShipPreviewAction.GET_SCHEMATIC;
				}
			}
			else
			{
				// For an owned ship with a positive upgrade cost, the action is UPGRADE when
				// affordable, SWITCH_TO when it is not the current ship, and GET_SCHEMATIC
				// otherwise. With a cost of 0 or less, the current ship gets NONE and the others
				// get SWITCH_TO.
				if(cost > 0)
				{
					if(count >= cost)
					{
						c.currentAction = ShipPreviewAction.UPGRADE;
					}
					else if(!itemEquippedInCurrentCategory)
					{
						c.currentAction = ShipPreviewAction.SWITCH_TO;
					}
					else
					{
						c.currentAction = ShipPreviewAction.GET_SCHEMATIC;
					}
				}
				else if (itemEquippedInCurrentCategory)
				{
					c.currentAction = ShipPreviewAction.NONE;
				}
				else
				{
					c.currentAction = ShipPreviewAction.SWITCH_TO;
				}
			}
			
			// readyToBuildCount counts the entries that can be built or upgraded right now.
			if(c.currentAction == ShipPreviewAction.BUILD || c.currentAction == ShipPreviewAction.UPGRADE)
			{
				readyToBuildCount++;
			}
		}
		
		DispatchEvent(BuildableShipsChanged);
	}
	
	private void DispatchEvent(System.Action action)
	{
		// The event is null when no handler is subscribed.
		if(action != null)
		{
			action();
		}
	}
	
	private void OnCurrentShipChanged()
	{
		RefreshPreviewEntries();
	}
	
	#region NOTIFICATION_ACTION_INFO
	public class ShipPreviewEntry
	{
		public ShipSchematicInfo info;
		public int count;
		public Ship characterShip;
		public ShipPreviewAction currentAction;
		
		public int PercentComplete()
		{
			if(info == null)
			{
				return 0;
			}
			// A cost of -1 reads as 100 and a cost of 0 as 0. Otherwise the result is count over
			// cost in integer math: 3 of 4 gives 75, and 6 of 4 gives 150 because nothing caps it.
			if(info.cost == -1)
			{
				return 100;
			}
			else if(info.cost == 0)
			{
				return 0;
			}
			return (int)( 100 * count / Mathf.Max(1, info.cost) );
		}
		
		public bool IsNotificationAction()
		{
			return currentAction == ShipPreviewAction.UPGRADE ||
				currentAction == ShipPreviewAction.BUILD;
		}
		
		public bool IsCurrentShip()
		{
			// The match is by reference to the character's current ship object.
			return characterShip != null && Account.Instance.character.CurrentShip == characterShip;
		}
		
		public bool IsOwned()
		{
			return characterShip != null;
		}
	}
	
	public enum ShipPreviewAction
	{
		BUILD,
		UPGRADE,
		GET_SCHEMATIC,
		SWITCH_TO,
		NONE
	}
	#endregion NOTIFICATION_ACTION_INFO
}
