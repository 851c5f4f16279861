/*
 * The states a conflict passes through, from not started to completed.
 */
namespace Conflict
{
	public enum ConflictStatus
	{
		NotStarted,
		Started,
		Succeeded,
		Failed,
		Completed
	}
}
