/// <summary>
/// Holds one string field, read and written under the JSON key "environment".
/// </summary>
public sealed class ServerEnvironment : JsonSerializable.ISerializable
{
	public string environment;

	public ServerEnvironment()
	{
	}

	public void Serialize(JsonSerializable.IStreamSerializer s)
	{
		s.Serialize("environment", ref environment);
	}
}
