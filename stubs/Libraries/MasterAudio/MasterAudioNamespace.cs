// Stands in for the Master Audio asset by Dark Tonic (DarkTonic.MasterAudio): the game only names its namespace in a using line.
namespace DarkTonic.MasterAudio
{
	internal static class MasterAudioNamespace
	{
	}
}
