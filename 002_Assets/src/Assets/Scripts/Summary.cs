/*
 * A name with a min and a max, read and written under the keys "name", "min" and "max".
 */
using static JsonSerializable;

public class Summary : ISerializable
{
	public string Name;
	public int Min;
	public int Max;

	public void Serialize(IStreamSerializer s)
	{
		s.Serialize("name", ref Name);
		s.Serialize("min", ref Min);
		s.Serialize("max", ref Max);
	}
}
