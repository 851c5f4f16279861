/*
 * The action a store grid runs when clicked, as an action string and its target, both read under
 * keys of the same names.
 */
using static JsonSerializable;

namespace TalreRia
{
	public sealed class StoreClickAction : ISerializable
	{
		public string action;
		public string target;

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("action", ref action);
			s.Serialize("target", ref target);
		}
	}
}
