/// <summary>
/// Posts the chosen language to preference/change_language as the "lang" parameter.
/// </summary>
public static class PreferenceMessages
{
	public static void ChangeLanguage(string language, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Post("preference/change_language", success, error,
			"lang", language);
	}
}
