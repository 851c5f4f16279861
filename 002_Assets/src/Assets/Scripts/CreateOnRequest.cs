/// <summary>
/// Sealed class with no members, so it can only be created or named.
/// </summary>
public sealed class CreateOnRequest
{
}
