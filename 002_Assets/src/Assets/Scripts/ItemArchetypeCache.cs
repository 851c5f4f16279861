/*
 * A server-backed cache of equipment archetypes. Find skips archetypes that were only partly
 * serialized. WithArchetypes collects the IDs that Find cannot resolve, requests only those, and
 * on success resolves the full ID list again in the order given. When nothing is missing, the
 * callback runs at once; after a failed request it never runs.
 */
using System;
using System.Collections.Generic;
using static JsonSerializable;

public class ItemArchetypeCache : NetMsg.RootObject, ISerializable
{
	public long id;
	public List<EquipmentArchetype> archetypes = new List<EquipmentArchetype>();

	public static ItemArchetypeCache Instance
	{
		get { return NetMsg.GetFirstAvailableInstance<ItemArchetypeCache>("item_archetype_cache"); }
	}

	public override string GetObjectTypeName()
	{
		return "item_archetype_cache";
	}

	public void Serialize(IStreamSerializer s)
	{
		s.Serialize("id", ref id);
		s.SerializeList("archetypes", ref archetypes);
		if (s.isLoading)
		{
			// AfterLoad runs only after both fields have been read.
			AfterLoad();
		}
	}

	public EquipmentArchetype Find(int archetypeId)
	{
		return archetypes.Find(archetype => archetype.id == archetypeId && !archetype.IncompleteSerialization());
	}

	public void WithArchetype(int archetypeId, Action<EquipmentArchetype> callback)
	{
		// Wraps the list form and hands back only the first resolved entry.
		WithArchetypes(new[] { archetypeId }, found => callback(found[0]));
	}

	// the archetypes come back in the order asked for; those not yet known are fetched first
	public void WithArchetypes(IList<int> archetypeIds, Action<EquipmentArchetype[]> callback)
	{
		var missing = new List<int>();
		for (int i = 0; i < archetypeIds.Count; i++)
		{
			// Duplicate IDs are requested once.
			if (Find(archetypeIds[i]) == null && !missing.Contains(archetypeIds[i]))
			{
				missing.Add(archetypeIds[i]);
			}
		}
		if (missing.Count == 0)
		{
			callback(Resolve(archetypeIds));
			return;
		}
		NetMsg.Get("item/archetypes",
			response => callback(Resolve(archetypeIds)),
			ErrorPanel.DoStandardError,
			NetMsg.ArrayParam("ids", missing.ToArray()));
	}

	private EquipmentArchetype[] Resolve(IList<int> archetypeIds)
	{
		var found = new EquipmentArchetype[archetypeIds.Count];
		for (int i = 0; i < archetypeIds.Count; i++)
		{
			// An entry stays null if the archetype is still unknown or incomplete after the fetch.
			found[i] = Find(archetypeIds[i]);
		}
		return found;
	}
}
