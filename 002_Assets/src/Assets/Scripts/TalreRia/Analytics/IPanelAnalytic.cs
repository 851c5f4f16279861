/*
 * Hooks for a panel opening and closing.
 */
namespace TalreRia.Analytics
{
	public interface IPanelAnalytic
	{
		void Opened();

		void Closed();
	}
}
