/// <summary>
/// An empty sealed class that declares no members and holds no state.
/// </summary>
public sealed class DontCreateOnRequest
{
}
