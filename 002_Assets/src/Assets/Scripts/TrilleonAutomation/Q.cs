/*
 * Static entry point for automation tests. The driver, the assertions and the game master are each
 * created on first use and then shared. Help fetches the GameHelperFunctions component on the
 * automation master, adding it when missing.
 */
namespace TrilleonAutomation
{
	public static class Q
	{
		static Driver sDriver;
		static Assert sAssert;
		static GameMaster sGame;

		public static Driver driver
		{
			get
			{
				if (sDriver == null)
				{
					sDriver = new Driver();
				}
				return sDriver;
			}
		}

		public static Assert assert
		{
			get
			{
				if (sAssert == null)
				{
					sAssert = new Assert();
				}
				return sAssert;
			}
		}

		public static GameHelperFunctions help
		{
			get
			{
				GameHelperFunctions helper = AutomationMaster.StaticSelf.GetComponent<GameHelperFunctions>();
				if (helper == null)
				{
					helper = AutomationMaster.StaticSelf.AddComponent<GameHelperFunctions>();
				}
				return helper;
			}
		}

		public static GameMaster game
		{
			get
			{
				if (sGame == null)
				{
					sGame = new GameMaster();
				}
				return sGame;
			}
		}
	}
}
