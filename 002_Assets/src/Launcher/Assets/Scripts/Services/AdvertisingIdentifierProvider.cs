/// <summary>
/// Holds a provider name together with its advertising identifier value, both set once in the
/// constructor.
/// </summary>
public class AdvertisingIdentifier
{
	public AdvertisingIdentifier(string provider, string value)
	{
		Provider = provider;
		Value = value;
	}

	public string Provider { get; private set; }

	public string Value { get; private set; }
}
