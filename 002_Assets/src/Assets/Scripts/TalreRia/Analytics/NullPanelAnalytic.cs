namespace TalreRia.Analytics
{
	// For panels whose opening and closing nobody tracks.
	public class NullPanelAnalytic : IPanelAnalytic
	{
		public void Opened()
		{
		}

		public void Closed()
		{
		}
	}
}
