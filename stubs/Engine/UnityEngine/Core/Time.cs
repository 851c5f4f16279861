// Stand-in for the Unity engine: UnityEngine.Time, advanced by the engine's fixed-step frame loop.
namespace UnityEngine
{
	public static class Time
	{
		public static float time
		{
			get { return (float)EngineLoop.sTime; }
		}

		public static float deltaTime
		{
			get { return EngineLoop.sFrameDelta * EngineLoop.sTimeScale; }
		}

		public static float smoothDeltaTime
		{
			get { return deltaTime; }
		}

		public static float unscaledDeltaTime
		{
			get { return EngineLoop.sFrameDelta; }
		}

		public static float unscaledTime
		{
			get { return (float)EngineLoop.sUnscaledTime; }
		}

		public static float realtimeSinceStartup
		{
			get { return (float)EngineLoop.sRealtime; }
		}

		/// <summary>
		/// The setter ignores its value, so the step stays at EngineLoop.FrameTime, whereas in
		/// Unity setting it changes the physics step.
		/// </summary>
		public static float fixedDeltaTime
		{
			get { return EngineLoop.FrameTime; }
			set { }
		}

		public static float timeScale
		{
			get { return EngineLoop.sTimeScale; }
			set { EngineLoop.sTimeScale = value; }
		}

		public static int frameCount
		{
			get { return EngineLoop.sFrameCount; }
		}

		public static float timeSinceLevelLoad
		{
			get { return (float)(EngineLoop.sTime - EngineLoop.sLevelLoadTime); }
		}
	}
}
