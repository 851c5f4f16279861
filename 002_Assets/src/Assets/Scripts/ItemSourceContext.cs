/// <summary>
/// Interface whose implementers can be closed and can produce a ConflictContext.
/// </summary>
public interface ItemSourceContext
{
	void Close();
	ConflictContext CreateConflictContext();
}
