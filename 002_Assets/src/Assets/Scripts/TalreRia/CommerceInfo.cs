namespace TalreRia
{
	// The player's purchase record from the server's "commerce" object.
	public class CommerceInfo : JsonSerializable.ISerializable
	{
		public int rmtPurchases;

		public void Serialize(JsonSerializable.IStreamSerializer s)
		{
			s.Serialize("rmt_purchases", ref rmtPurchases);
		}

		// a real-money purchase went through: count it before the server's next update does, and report it
		public static void RMTComplete()
		{
			CommerceInfo info = Account.Instance.commerce;
			info.rmtPurchases++;
			new CustomEvent("rmt_complete").Category("commerce").Value(info.rmtPurchases).Send();
		}
	}
}
