/// <summary>
/// Holds a question's text and image symbols, read from "question" and "image_symbols".
/// </summary>
public class AntiMacroQuestion : JsonSerializable.ISerializable
{
	public string text;
	public string[] imageSymbols;

	public void Serialize(JsonSerializable.IStreamSerializer s)
	{
		s.Serialize("question", ref text);
		s.SerializeArray("image_symbols", ref imageSymbols);
	}
}
