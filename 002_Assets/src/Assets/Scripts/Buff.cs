/// <summary>
/// Describes a stat modifier read from server JSON, with the keys "operator" and "value" mapping to
/// buffOperator and buffValue.
/// </summary>
[System.Serializable]
public class Buff : JsonSerializable.ISerializable
{
	public string name;
	public string shortName;
	public ImageRef icon;
	public string flavor;
	public string buffOperator;
	public float buffValue;
	public string stat;
	public string symbol;

	public virtual void Serialize( JsonSerializable.IStreamSerializer s )
	{
		s.Serialize("name", ref name);
		s.Serialize("short_name", ref shortName);
		s.Serialize("icon", ref icon);
		s.Serialize("flavor", ref flavor);
		s.Serialize("operator", ref buffOperator);
		s.Serialize("value", ref buffValue);
		s.Serialize("stat", ref stat);
		s.Serialize("symbol", ref symbol);
	}

	public string ChangeTrackingKey()
	{
		// Buffs equal in stat, operator and value share one key, such as "attack_add_5".
		return stat + "_" + buffOperator + "_"+ buffValue.ToString();
	}
}
