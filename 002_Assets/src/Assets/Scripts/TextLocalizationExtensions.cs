using TMPro;

public static class TextLocalizationExtensions
{
	// A key the table lacks is shown as given: the server also sends ready-made text where a key may stand.
	public static void SetTextLocalized(this TMP_Text text, string key, params object[] args)
	{
		string value;
		if (!LanguageManager.instance.TryGetValue(key, out value))
		{
			value = key ?? string.Empty;
		}
		text.text = args != null && args.Length > 0 ? string.Format(value, args) : value;
	}
}
