/// <summary>
/// Asks the server's game_timer/get_timer endpoint for the timer with the given symbol.
/// </summary>
public static class GameTimerMessages
{
	public static void GetTimer(string symbol, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Get("game_timer/get_timer", success, error,
			"symbol", symbol);
	}
}
