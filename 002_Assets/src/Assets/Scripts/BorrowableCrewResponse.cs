/*
 * Reads or writes the borrowable crew array under the key borrowable_crew.
 */
using static JsonSerializable;

public sealed class BorrowableCrewResponse : ISerializable
{
	public UnownedCrew[] borrowableCrew;

	public void Serialize(IStreamSerializer s)
	{
		s.SerializeArray("borrowable_crew", ref borrowableCrew);
	}
}
