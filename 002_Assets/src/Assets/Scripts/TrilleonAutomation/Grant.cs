/*
 * Amounts of dilithium and experience for a test to grant the player.
 */
namespace TrilleonAutomation
{
	public class Grant
	{
		public int Dilithium;
		public int Experience;
	}
}
