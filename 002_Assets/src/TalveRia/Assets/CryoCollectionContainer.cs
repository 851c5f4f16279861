/*
 * Deserializes the "collection_info" list into milestones.
 */
using System.Collections.Generic;
using static JsonSerializable;

public class CryoCollectionContainer : ISerializable {
	public List<CryostasisMilestone> milestones;

	public CryoCollectionContainer(){}

	public void Serialize(IStreamSerializer s) {
		s.SerializeList("collection_info", ref milestones);
	}
}
