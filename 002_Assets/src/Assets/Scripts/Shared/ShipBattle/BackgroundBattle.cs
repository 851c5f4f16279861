/*
 * Carries two ship strings, mapped to the JSON keys ship0 and ship1.
 */
using static JsonSerializable;


namespace ShipBattle
{
	public class BackgroundBattle : ISerializable
	{
		public string ship0;
		public string ship1;

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("ship0", ref ship0);
			s.Serialize("ship1", ref ship1);
		}
	}
}
