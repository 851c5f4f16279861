namespace TrilleonAutomation
{
	// What a test has the game master give the player before it starts.
	public class Grant
	{
		public int Dilithium;
		public int Experience;
	}
}
