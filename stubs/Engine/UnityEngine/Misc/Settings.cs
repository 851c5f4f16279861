// Stand-in for the Unity engine: SystemInfo (a plain Linux desktop), QualitySettings and RenderSettings (values kept),
// Handheld, StaticBatchingUtility and CrashReporting (nothing to do here).
using System;

namespace UnityEngine
{
	public enum DeviceType
	{
		Unknown,
		Handheld,
		Console,
		Desktop
	}

	public enum NPOTSupport
	{
		None,
		Restricted,
		Full
	}

	public enum OperatingSystemFamily
	{
		Other,
		MacOSX,
		Windows,
		Linux
	}

	public static class SystemInfo
	{
		public const string unsupportedIdentifier = "n/a";

		public static string deviceModel
		{
			get { return "PC"; }
		}

		public static string deviceName
		{
			get { return Environment.MachineName; }
		}

		public static DeviceType deviceType
		{
			get { return DeviceType.Desktop; }
		}

		public static string deviceUniqueIdentifier
		{
			get { return "00000000000000000000000000000000"; }
		}

		public static string operatingSystem
		{
			// Always reports Linux with the runtime's OS version number, even when running on
			// another system, where Unity reports the real one.
			get { return "Linux " + Environment.OSVersion.Version; }
		}

		public static OperatingSystemFamily operatingSystemFamily
		{
			get { return OperatingSystemFamily.Linux; }
		}

		public static string processorType
		{
			get { return "x86_64"; }
		}

		public static int processorCount
		{
			get { return Environment.ProcessorCount; }
		}

		/// <summary>
		/// Frequency and memory size are fixed numbers here, not read from the machine as in Unity.
		/// </summary>
		public static int processorFrequency
		{
			get { return 2400; }
		}

		public static int systemMemorySize
		{
			get { return 8192; }
		}

		public static int graphicsDeviceID
		{
			get { return 0; }
		}

		public static string graphicsDeviceName
		{
			get { return "Null Device"; }
		}

		public static string graphicsDeviceVendor
		{
			get { return "Unity"; }
		}

		public static int graphicsDeviceVendorID
		{
			get { return 0; }
		}

		public static string graphicsDeviceVersion
		{
			get { return "NULL 1.0 [1.0]"; }
		}

		public static int graphicsMemorySize
		{
			get { return 1024; }
		}

		public static bool graphicsMultiThreaded
		{
			get { return false; }
		}

		public static int graphicsShaderLevel
		{
			get { return 50; }
		}

		public static int maxTextureSize
		{
			get { return 8192; }
		}

		public static NPOTSupport npotSupport
		{
			get { return NPOTSupport.Full; }
		}

		public static bool supportsRenderTextures
		{
			get { return true; }
		}

		public static bool supportsRenderToCubemap
		{
			get { return true; }
		}

		public static bool supportsImageEffects
		{
			get { return true; }
		}

		public static bool supportsShadows
		{
			get { return true; }
		}

		public static bool supportsInstancing
		{
			get { return true; }
		}

		public static bool supportsVibration
		{
			get { return false; }
		}

		public static bool supportsGyroscope
		{
			get { return false; }
		}

		public static bool supportsAccelerometer
		{
			get { return false; }
		}

		public static bool supportsLocationService
		{
			get { return false; }
		}

		public static float batteryLevel
		{
			get { return -1f; }
		}

		/// <summary>
		/// Both format checks answer true for every format, where Unity asks the graphics device.
		/// </summary>
		public static bool SupportsRenderTextureFormat(RenderTextureFormat format)
		{
			return true;
		}

		public static bool SupportsTextureFormat(TextureFormat format)
		{
			return true;
		}
	}

	public enum ShadowQuality
	{
		Disable,
		HardOnly,
		All
	}

	public enum AnisotropicFiltering
	{
		Disable,
		Enable,
		ForceEnable
	}

	public enum BlendWeights
	{
		OneBone = 1,
		TwoBones = 2,
		FourBones = 4
	}

	public static class QualitySettings
	{
		static int sLevel = 3;

		public static readonly string[] names = { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
		public static float lodBias = 1f;
		public static int maximumLODLevel;
		public static int masterTextureLimit;
		public static int antiAliasing;
		public static int vSyncCount = 1;
		public static int pixelLightCount = 2;
		public static ShadowQuality shadows = ShadowQuality.All;
		public static float shadowDistance = 40f;
		public static int shadowCascades = 1;
		public static AnisotropicFiltering anisotropicFiltering = AnisotropicFiltering.Enable;
		public static bool softParticles;
		public static bool realtimeReflectionProbes = true;
		public static bool billboardsFaceCameraPosition;
		public static int particleRaycastBudget = 256;
		public static int asyncUploadTimeSlice = 2;
		public static int asyncUploadBufferSize = 4;
		public static BlendWeights blendWeights = BlendWeights.TwoBones;

		public static int GetQualityLevel()
		{
			return sLevel;
		}

		public static void SetQualityLevel(int index)
		{
			SetQualityLevel(index, true);
		}

		/// <summary>
		/// Only the level index changes, clamped to 0..5 (9 gives 5, -1 gives 0), and
		/// applyExpensiveChanges is ignored; unlike Unity, the shadow, LOD and other fields above
		/// keep their values when the level changes.
		/// </summary>
		public static void SetQualityLevel(int index, bool applyExpensiveChanges)
		{
			sLevel = Mathf.Clamp(index, 0, names.Length - 1);
		}

		public static void IncreaseLevel()
		{
			SetQualityLevel(sLevel + 1);
		}

		public static void DecreaseLevel()
		{
			SetQualityLevel(sLevel - 1);
		}
	}

	public enum FogMode
	{
		Linear = 1,
		Exponential = 2,
		ExponentialSquared = 3
	}

	public static class RenderSettings
	{
		public static Material skybox;
		public static bool fog;
		public static FogMode fogMode = FogMode.ExponentialSquared;
		public static Color fogColor = Color.gray;
		public static float fogDensity = 0.01f;
		public static float fogStartDistance;
		public static float fogEndDistance = 300f;
		public static Rendering.AmbientMode ambientMode;
		public static Color ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f);
		public static Color ambientSkyColor = new Color(0.212f, 0.227f, 0.259f, 1f);
		public static Color ambientEquatorColor = new Color(0.114f, 0.125f, 0.133f, 1f);
		public static Color ambientGroundColor = new Color(0.047f, 0.043f, 0.035f, 1f);
		public static float ambientIntensity = 1f;
		public static float reflectionIntensity = 1f;
		public static int reflectionBounces = 1;
		public static Rendering.DefaultReflectionMode defaultReflectionMode;
		public static int defaultReflectionResolution = 128;
		public static Cubemap customReflection;
		public static Light sun;
		public static float haloStrength = 0.5f;
		public static float flareStrength = 1f;
	}

	public static class Handheld
	{
		public static bool use32BitDisplayBuffer = true;

		public static void Vibrate()
		{
		}

		public static void PlayFullScreenMovie(string path)
		{
		}

		public static void StartActivityIndicator()
		{
		}

		public static void StopActivityIndicator()
		{
		}

		public static void ClearShaderCache()
		{
		}
	}

	public static class StaticBatchingUtility
	{
		public static void Combine(GameObject staticBatchRoot)
		{
		}

		public static void Combine(GameObject[] gos, GameObject staticBatchRoot)
		{
		}
	}
}

namespace UnityEngine.CrashLog
{
	public static class CrashReporting
	{
		public static string projectId { get; private set; }
		public static string appVersion { get; private set; }

		public static void Init(string projectId)
		{
			Init(projectId, "", "");
		}

		public static void Init(string projectId, string appVersion, string crashReporterRoot)
		{
			CrashReporting.projectId = projectId;
			CrashReporting.appVersion = appVersion;
		}
	}
}

namespace UnityEngine.Serialization
{
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class FormerlySerializedAsAttribute : Attribute
	{
		readonly string m_OldName;

		public FormerlySerializedAsAttribute(string oldName)
		{
			m_OldName = oldName;
		}

		public string oldName
		{
			get { return m_OldName; }
		}
	}
}

namespace UnityEngine.Assertions
{
	internal static class AssertionsNamespace
	{
	}
}

namespace UnityEngine.Networking
{
	internal static class NetworkingNamespace
	{
	}
}
