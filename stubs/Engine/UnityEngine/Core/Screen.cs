// Stand-in for the Unity engine: UnityEngine.Screen, a fixed 1280x720 screen that keeps what is set.
namespace UnityEngine
{
	public struct Resolution
	{
		public int width;
		public int height;
		public int refreshRate;
	}

	public static class Screen
	{
		static int sWidth = 1280;
		static int sHeight = 720;

		public static int width
		{
			get { return sWidth; }
		}

		public static int height
		{
			get { return sHeight; }
		}

		/// <summary>
		/// This is always 96 here, whereas Unity reports the display's real DPI.
		/// </summary>
		public static float dpi
		{
			get { return 96f; }
		}

		public static bool fullScreen { get; set; }

		public static Resolution currentResolution
		{
			get { return new Resolution { width = sWidth, height = sHeight, refreshRate = 60 }; }
		}

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			sWidth = width;
			sHeight = height;
			fullScreen = fullscreen;
		}
	}
}
