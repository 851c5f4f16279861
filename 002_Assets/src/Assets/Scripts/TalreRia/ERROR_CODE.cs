/*
 * Named numeric error codes for no item selected, an unsupported action and a failed payment.
 */
namespace TalreRia
{
	public static class ERROR_CODE
	{
		public const int NO_ITEM_SELECTED = 1001;
		public const int UNSUPPORTED = 1002;
		public const int PAYMENT_PROCESS_FAILED = 1003;
	}
}
