/// <summary>
/// Posts a pack choice to pack/choose; a null bundle is sent as empty text.
/// </summary>
public static class PackMessages
{
	public static void Choose(long packId, string bundle, int choice, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post("pack/choose", success, error,
			"id", packId.ToString(),
			"bundle", bundle ?? string.Empty,
			"choice", choice.ToString());
	}
}
