// Stand-in for the Unity engine: UnityEngine.Application. The platform is the device the Player plays
// (EngineLoop.devicePlatform, a Linux player until it names one); OpenURL is recorded in EngineLoop.openedUrls and
// printed, as the device would open a browser.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13,
		LinuxEditor = 16,
		WebGLPlayer = 17
	}

	public enum SystemLanguage
	{
		Afrikaans = 0,
		Arabic = 1,
		Basque = 2,
		Belarusian = 3,
		Bulgarian = 4,
		Catalan = 5,
		Chinese = 6,
		Czech = 7,
		Danish = 8,
		Dutch = 9,
		English = 10,
		Estonian = 11,
		Faroese = 12,
		Finnish = 13,
		French = 14,
		German = 15,
		Greek = 16,
		Hebrew = 17,
		Hungarian = 18,
		Icelandic = 19,
		Indonesian = 20,
		Italian = 21,
		Japanese = 22,
		Korean = 23,
		Latvian = 24,
		Lithuanian = 25,
		Norwegian = 26,
		Polish = 27,
		Portuguese = 28,
		Romanian = 29,
		Russian = 30,
		SerboCroatian = 31,
		Slovak = 32,
		Slovenian = 33,
		Spanish = 34,
		Swedish = 35,
		Thai = 36,
		Turkish = 37,
		Ukrainian = 38,
		Vietnamese = 39,
		ChineseSimplified = 40,
		ChineseTraditional = 41,
		Unknown = 42
	}

	public static class Application
	{
		static string sPersistentDataPath;

		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived;

		public static RuntimePlatform platform
		{
			get { return EngineLoop.devicePlatform; }
		}

		/// <summary>
		/// Always false here; Unity gives true when running in the Editor.
		/// </summary>
		public static bool isEditor
		{
			get { return false; }
		}

		public static bool isPlaying
		{
			get { return true; }
		}

		public static string bundleIdentifier
		{
			get { return "com.example.game"; }
		}

		/// <summary>
		/// Always English here; Unity reports the language the device is set to.
		/// </summary>
		public static SystemLanguage systemLanguage
		{
			get { return SystemLanguage.English; }
		}

		/// <summary>
		/// Unity picks a fixed folder per platform and reads no environment variable.
		/// </summary>
		public static string persistentDataPath
		{
			get
			{
				if (sPersistentDataPath == null)
				{
					sPersistentDataPath = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
					if (string.IsNullOrEmpty(sPersistentDataPath))
					{
						sPersistentDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Game");
					}
					Directory.CreateDirectory(sPersistentDataPath);
				}
				return sPersistentDataPath;
			}
		}

		internal static void ForgetPersistentDataPath()
		{
			sPersistentDataPath = null;
		}

		public static void OpenURL(string url)
		{
			EngineLoop.openedUrls.Add(url);
			Console.Out.WriteLine("(opens " + url + ")");
		}

		public static void Quit()
		{
			EngineLoop.SendToAll("OnApplicationQuit");
			EngineLoop.quitRequested = true;
		}

		internal static void RaiseLog(string condition, string stackTrace, LogType type)
		{
			if (logMessageReceived != null)
			{
				logMessageReceived(condition, stackTrace, type);
			}
		}
	}
}
