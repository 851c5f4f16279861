// Stands in for the Google Play services availability plugin (its static GooglePlayAvailability class). This machine is no Android device with Google Play services.
public static class GooglePlayAvailability
{
	public static bool IsAvailable()
	{
		return false;
	}
}
