/// <summary>
/// Callback signature taking one crew member and a count.
/// </summary>
public delegate void ConsumeMultipleCrewItems(Crew crew, int count);
