// the first values are the server's active_status numbers; the pending ones exist only while the player picks crew
public enum CrewActiveStatus
{
	Idle = 0,
	Active = Idle,
	OnShuttle = 1,
	OnVoyage = 3,
	PendingOnShuttle = 100,
	PendingOnVoyage = 101
}
