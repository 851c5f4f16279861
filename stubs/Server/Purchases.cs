// Stand-in for the game server and the platform: payments. No payment is ever taken here: every purchase answers
// "not paid" (refused or cancelled), unless a test has called PayNext, which lets the next one through.
namespace Stubs.Server
{
	public sealed class Purchases
	{
		int _paid;

		public void PayNext()
		{
			_paid++;
		}

		// True once for each PayNext: the purchase being made is paid.
		public bool TakePaid()
		{
			if (_paid == 0)
			{
				return false;
			}
			_paid--;
			return true;
		}
	}
}
