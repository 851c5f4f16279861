/*
 * One cell of a store layout: a format string, primary and secondary content, and a click action
 * for the primary one. Each nested object serializes itself through the same IStreamSerializer
 * call.
 */
using static JsonSerializable;

namespace TalreRia
{
	public sealed class StoreLayoutGrid : ISerializable
	{
		public string format;
		public StoreLayoutGridContent primary_content;
		public StoreLayoutGridContent secondary_content;
		public StoreClickAction primary_click_action;

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("format", ref format);
			s.Serialize("primary_content", ref primary_content);
			s.Serialize("secondary_content", ref secondary_content);
			s.Serialize("primary_click_action", ref primary_click_action);
		}
	}
}
