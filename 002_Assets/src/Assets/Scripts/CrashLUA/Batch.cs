namespace CrashLUA
{
	// The GUI scenes the panels are grouped into; NavigationIndex counts on this order.
	public enum Batch
	{
		UIConflict,
		UISectorMap,
		UIMainGUI,
		UIMainGUI2
	}
}
