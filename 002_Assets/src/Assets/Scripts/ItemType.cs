// the values are the server's item type numbers
public enum ItemType
{
	None = 0,
	Equipment = 2,
	Component = 3,
	ShuttleConsumable = 4,
	ShuttleToken = 6,
	CrewExperienceTraining = 7,
	ShipSchematic = 8,
	ReplicatorRation = 9,
	HonorableCitation = 10,
	Buff = 11,
	StarbaseComponent = 12,
	VoyageConsumable = 13
}
