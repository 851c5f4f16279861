/*
 * Holds device-dependent rendering quality settings on a singleton and pushes them to Unity's
 * global state. Each setting property stores an enum, writes the matching engine value (shader
 * LOD, master texture limit, antialiasing) only when the value changes, and raises its own change
 * event. Screen scaling works from a resolution cached on the first SetScreenScale call. Awake
 * makes that call before building DeviceInfo, because DeviceInfo reads the cached resolution and
 * the default scale back through the singleton. Resolution changes reach the screen only through
 * ApplyScreenSize, which SetScreenScale calls only when canApplyScreenSize is true.
 */
using UnityEngine;
using static JsonSerializable;
using System.Text;
public class QualityManager : SingletonMonoBehaviour<QualityManager, CreateOnRequest>
{

	/// <summary>
	// Automatically detect the correct texture compression variant to use given the hardware's specs
	/// </summary>
	/// <returns>The correct texture variant.</returns>
	public static string GetAndroidCompressionVariant ()
	{
		// Returns a folder-style suffix with a trailing slash, or an empty string off Android or
		// when no check matches. The ETC2 test runs first, so the GPU-name checks are reached only
		// for shader level under 30 or an ES 2.0 device version.
		if (Application.platform == RuntimePlatform.Android) 
		{
			// Supports ETC2
			if(SystemInfo.graphicsShaderLevel >= 30 && !SystemInfo.graphicsDeviceVersion.Contains("ES 2.0"))
			{
				return "etc2/";
			}
			
			// Nvidia
			string variant = SystemInfo.graphicsDeviceName.ToLower();
			if (variant.Contains("nvidia")) 
			{
				return "dxt/";
			}  
			// PowerVR
			else if (variant.Contains("powervr")) 
			{
				return "pvr/";
			} 
			// ATC
			else if (variant.Contains("adreno")) 
			{
				return "atc/";
			}
		} 
		return string.Empty;
	}
	


	/// <summary>
	/// Mapped to Shader.globalMaximumLOD in the shaderQuality setter: 200, 250, 500, and 1000 for
	/// kExtreme or any other value.
	/// </summary>
	public enum ShaderLevel {
		kLow = 0,
		kMedium = 1,
		kHigh = 2,
		kExtreme = 3	
	}
	
	/// <summary>
	/// Cast straight to QualitySettings.masterTextureLimit, which drops that many mip levels: 1
	/// halves and 2 quarters texture resolution.
	/// </summary>
	public enum TextureDimention {
		kFull =     0,
		kHalf =     1,
		kQuarter =  2
	}
	
	/// <summary>
	/// Values are sample counts cast directly to QualitySettings.antiAliasing, so 0 means off.
	/// </summary>
	public enum MSAASetting {
		kNone = 	0,
		kLow = 		2,
		kMedium = 	4,
		kHigh = 	8
	}
	
	public enum MeshQuality {
		kLow =		0,
		kMedium = 	1,
		kHigh = 	2
	}

	/// <summary>
	/// Event Handler for when a quality setting has been changed
	/// </summary>
	public delegate void QualityEventHandler();
	/// <summary>
	/// The shader, texture and MSAA events fire only when the property value changes;
	/// OnResolutionQualityChange fires on every ApplyScreenSize call.
	/// </summary>
	public QualityEventHandler OnShaderQualityChange;
	public QualityEventHandler OnResolutionQualityChange;
	public QualityEventHandler OnTextureQualityChange;
	public QualityEventHandler OnMSAAQualityChange;
	
	/// <summary>
	/// Returns a scale that brings a high-density iOS or Android screen down to an effective 230
	/// DPI, else 1. Example: 326 DPI gives 230/326 ≈ 0.71, while 230 DPI or less, or any other
	/// platform, gives 1.
	/// </summary>
	public float CalculateDefaultScreenSize()
	{
		// iPad 3 Fix - Retina
		if (Application.platform == RuntimePlatform.IPhonePlayer && Screen.dpi > 230) {
			float resScale = 230/Screen.dpi;
			return resScale;
		}
		// Android - Retina
		else if (Application.platform == RuntimePlatform.Android && Screen.dpi > 230) {
			float resScale = 230/Screen.dpi;
			return resScale;
		}
		return 1f;
	}
	
	
	/// <summary>
	/// Dots Per Inch of the current screen; adjusted for the screenScale
	/// </summary>
	/// <value>Returns the post-multiplied DPI</value>
	public float currentDPI
	{
		get
		{
			// Example: 326 DPI at scale 0.75 reports 244.5.
			return (Screen.dpi * screenScale);
		}
	}

	/// <summary>
	/// Can the Quality Manager adjust screen size; this can over-ride runtime settings keep the AA#
	/// </summary>
	public bool canApplyScreenSize = false;

	// Shader Variables //
	private ShaderLevel _shaderQuality = ShaderLevel.kExtreme;
	public ShaderLevel shaderQuality
	{
		set
		{
			// Assigning the current level does nothing, so the default kExtreme never writes the
			// LOD until another level is set.
			if (_shaderQuality != value) 
			{
				_shaderQuality = value;
				// Handlers run before the switch below, so Shader.globalMaximumLOD still holds the
				// previous level's value while they execute.
				if(OnShaderQualityChange != null)
				{
					OnShaderQualityChange();
				}
				switch(_shaderQuality)
				{
					case ShaderLevel.kLow: Shader.globalMaximumLOD = 200; break;
					case ShaderLevel.kMedium: Shader.globalMaximumLOD = 250; break;
					case ShaderLevel.kHigh: Shader.globalMaximumLOD = 500; break;
					default: Shader.globalMaximumLOD = 1000; break;
				}
			}
		}
		get
		{
			return _shaderQuality;
		}
	}

	// Screen Variables //
	private bool needsResolutionCache = true;
	private float _screenScale = 1;

	/// <summary>
	/// Captured from Screen.currentResolution on the first SetScreenScale call and not refreshed
	/// after that; ApplyScreenSize scales from it, so repeated scaling does not compound.
	/// </summary>
	public Resolution originalResolution {get; private set;}
	public float screenScale { get{ return _screenScale; } }

	/// <summary>
	/// Set the scale for the QualityManager
	/// </summary>
	/// <param name="value">Value.</param>
	/// <param name="apply">If set to <c>true</c> the new screen size will be applied immediately</param>
	public void SetScreenScale(float value, bool apply = true)
	{
		if(needsResolutionCache)
		{
			originalResolution = Screen.currentResolution;
			needsResolutionCache = false;
		}

		// The comparison uses the unclamped argument: passing 0.3 stores 0.5, and passing 0.3
		// again still differs from 0.5, so it clamps and applies again.
		if(_screenScale != value)
		{
			_screenScale = Mathf.Clamp(value, 0.5f, 1.0f);
			// ApplyScreenSize itself has no such check; only this path honours canApplyScreenSize,
			// which defaults to false.
			if(apply && canApplyScreenSize)
			{
				ApplyScreenSize();
			}
		}
	}

	/// <summary>
	/// Applies the _screenScale to the resoltion and invokes the OnResolutionQualityChange Event if there are any subscribers
	/// </summary>
	public void ApplyScreenSize()
	{
		// Both dimensions scale from the cached original, not from the current screen size.
		float newW = originalResolution.width * _screenScale;
		float newH = originalResolution.height * _screenScale;
		
		// If our screen height is lower than 480, it was too low
		if (newH < 480)
		{
			// Example: 1280x720 at scale 0.5 gives 640x360; 360 is under 480, so multi = 1.333
			// lifts it to 853.3x480, keeping the aspect ratio, and the casts below truncate it to
			// 853x480.
			float multi = 480.0f / newH;
			newW *= multi;
			newH *= multi;
		}
		Screen.SetResolution( (int)newW, (int)newH, Screen.fullScreen);
		if(OnResolutionQualityChange != null)
		{
			OnResolutionQualityChange();
		}
	}

	// Texture Variables //
	private TextureDimention _textureScale;
	/// <summary>
	/// Texture Limit
	/// </summary>
	/// <value>The texture scale.</value>
	public TextureDimention textureScale
	{
		set
		{
			// The field starts at kFull, so setting kFull first leaves masterTextureLimit
			// untouched.
			if (_textureScale != value) 
			{
				_textureScale = value;
				QualitySettings.masterTextureLimit = (int)_textureScale;
				if(OnTextureQualityChange != null)
				{
					OnTextureQualityChange();
				}
			}
		}
		get
		{
			return _textureScale;
		}
	}
	
	// MSAA Variables //
	private MSAASetting _MSAALevel;
	public MSAASetting MSAALevel
	{
		set
		{
			if (_MSAALevel != value) 
			{
				// On iOS and Android the level is still stored and the event still raised; only
				// the engine setting is skipped.
				_MSAALevel = value;
				// Not supported on iOS or Android
				if (Application.platform != RuntimePlatform.IPhonePlayer && Application.platform != RuntimePlatform.Android) 
				{
					QualitySettings.antiAliasing = (int)value;
				}
				if(OnMSAAQualityChange != null)
				{
					OnMSAAQualityChange();
				}
			}
		}
		get
		{
			return _MSAALevel;
		}
	}
	
	

	/// <summary>
	/// Snapshot of hardware and display facts, taken when the object is constructed; calling
	/// Capture again refreshes it.
	/// </summary>
	public class DeviceInfo : ISerializable {
		public string platform;
		public string model;
		public string type;
		public string deviceName;
		public string deviceUniqueId;
		public int gfxDeviceId;
		public string gfxDeviceName;
		public string gfxVendor;
		public int gfxDeviceVendorId;
		public string gfxDeviceVersion;
		public int gfxMemorySize;
		public int gfxShaderLevel;
		public bool gfxMultiThreaded;
		public string operatingSystem;
		public string cpuType;
		public int cpuCount;
		public int cpuMemSize;
		public float screenSizeInches;
		public string compressionVariant; 
		public Vector2 screenPixels;
		public float suggestedScale;
		public NPOTSupport npotSupport;
		public bool supportsRenderTextures;
		public bool supportsRenderToCubemap;
        /// <summary>
        /// Capture leaves these two unassigned.
        /// </summary>
        public string iOSDeviceGeneration;
        public string iOSSystemVersion;
        public DeviceInfo() {
			Capture();
		}
		
		public void Capture(){
			platform = Application.platform.ToString();
			model = SystemInfo.deviceModel;
			type = SystemInfo.deviceType.ToString();
			deviceName = SystemInfo.deviceName;
			deviceUniqueId = "disabled";
			gfxDeviceId = SystemInfo.graphicsDeviceID;
			gfxDeviceName = SystemInfo.graphicsDeviceName;
			gfxMultiThreaded = SystemInfo.graphicsMultiThreaded;
			gfxVendor = SystemInfo.graphicsDeviceVendor;
			gfxDeviceVendorId = SystemInfo.graphicsDeviceVendorID;
			gfxDeviceVersion = SystemInfo.graphicsDeviceVersion;
			gfxMemorySize = SystemInfo.graphicsMemorySize;
			gfxShaderLevel = SystemInfo.graphicsShaderLevel;
			operatingSystem = SystemInfo.operatingSystem;
			cpuType = SystemInfo.processorType;
			cpuCount = SystemInfo.processorCount;
			cpuMemSize = SystemInfo.systemMemorySize;
			screenSizeInches = ScreenUtl.ScreenSizeInches;

			compressionVariant = QualityManager.GetAndroidCompressionVariant();
			// Reads the singleton's cached resolution, so it means something only after
			// SetScreenScale has run once; Awake orders its calls for this.
			screenPixels = new Vector2(instance.originalResolution.width, instance.originalResolution.height);
			suggestedScale = instance.CalculateDefaultScreenSize();
			npotSupport = SystemInfo.npotSupport;
			supportsRenderTextures = SystemInfo.supportsRenderTextures;
			supportsRenderToCubemap = SystemInfo.supportsRenderToCubemap;
        }
		
		/// <summary>
		/// Writes a subset of the captured fields: platform, deviceUniqueId and gfxDeviceVersion
		/// are left out, and gfxDeviceVendorId goes under the key gfxVendorId.
		/// </summary>
		public void Serialize(IStreamSerializer s){
			s.Serialize("model", ref this.model);
			s.Serialize("type", ref this.type);
			s.Serialize("deviceName", ref this.deviceName);
			s.Serialize("gfxDeviceId", ref this.gfxDeviceId);
			s.Serialize("gfxDeviceName", ref this.gfxDeviceName);
			s.Serialize("gfxVendor", ref this.gfxVendor);
			s.Serialize("gfxVendorId", ref this.gfxDeviceVendorId);
			s.Serialize("gfxMemorySize", ref this.gfxMemorySize);
			s.Serialize("gfxShaderLevel", ref this.gfxShaderLevel);
			s.Serialize("operatingSystem", ref this.operatingSystem);
			s.Serialize("cpuType", ref this.cpuType);
			s.Serialize("cpuCount", ref this.cpuCount);
			s.Serialize("cpuMemSize", ref this.cpuMemSize);
			s.Serialize("screenSizeInches", ref this.screenSizeInches);
			s.Serialize("compressionVariant", ref this.compressionVariant);
			s.Serialize("screenPixels", ref this.screenPixels);
			s.Serialize("suggestedScale", ref this.suggestedScale);
			s.Serialize("gfxMultiThreaded", ref this.gfxMultiThreaded);
			s.SerializeEnum<NPOTSupport>("npotSupport", ref this.npotSupport);
			s.Serialize("supportsRenderTextures", ref this.supportsRenderTextures);
			s.Serialize("supportsRenderToCubemap", ref this.supportsRenderToCubemap);
            s.Serialize("iOSDeviceGeneration", ref this.iOSDeviceGeneration);
            s.Serialize("iOSSystemVersion", ref this.iOSSystemVersion);

		}
		
		/// <summary>
		/// Builds a multi-line report with padded labels; it omits screen size in inches, operating
		/// system, device version and the iOS fields.
		/// </summary>
		public override string ToString() {
			StringBuilder sb = new StringBuilder();
			sb.Append("Platform               : ");
			sb.AppendLine(platform);
			sb.Append("Native Screen Size     : ");
			sb.Append(screenPixels.x.ToString());
			sb.Append(" by ");
			sb.AppendLine(screenPixels.y.ToString());
			sb.Append("Suggested Scale        : ");
			sb.AppendLine(suggestedScale.ToString());
			sb.Append("Device Name            : ");
			sb.AppendLine(deviceName);
			sb.Append("Device Type            : ");
			sb.AppendLine(type);
			sb.Append("Device Model           : ");
			sb.AppendLine(model);
			sb.Append("Device Vendor Name     : ");
			sb.AppendLine(gfxVendor);
			sb.Append("Device Vendor Id       : ");
			sb.AppendLine(gfxDeviceVendorId.ToString());
			sb.Append("Device Name            : ");
			sb.AppendLine(gfxDeviceName);
			sb.Append("Device Id              : ");
			sb.AppendLine(gfxDeviceId.ToString());
			sb.Append("Graphics Memory        : ");
			sb.AppendLine(gfxMemorySize.ToString());
			sb.Append("Graphics Multithread   : ");
			sb.AppendLine(gfxMultiThreaded.ToString());
			sb.Append("Graphics Shader Level  : ");
			sb.AppendLine(gfxShaderLevel.ToString());
			sb.Append("Graphics NPOT Support  : ");
			sb.AppendLine(npotSupport.ToString());
			sb.Append("CPU Count              : ");
			sb.AppendLine(cpuCount.ToString());
			sb.Append("CPU Type               : ");
			sb.AppendLine(cpuType);
			sb.Append("System Memory          : ");
			sb.AppendLine(cpuMemSize.ToString());
			sb.Append("Suggested Compression  : ");
			sb.AppendLine(compressionVariant);
			sb.Append("Render Textures?       : ");
			sb.AppendLine(supportsRenderTextures.ToString());
			sb.Append("Render To CubeMaps?    : ");
			sb.AppendLine(supportsRenderToCubemap.ToString());
			return sb.ToString();
		}
	}
	
	public DeviceInfo deviceInfo;
	
	public override void Awake ()
	{
		base.Awake ();

		// Passing the current scale leaves the scale unchanged and applies nothing; the call only
		// caches originalResolution, which DeviceInfo needs next.
		SetScreenScale(_screenScale, false);
		deviceInfo = new DeviceInfo();
	}
	
	/// <summary>
	/// Sets Shader,Resolution,TextureDimension,and MSAA to Optimal default values based on the device.
	/// </summary>
	public void SetToDefaults()
	{

		// Devices at shader level 30 or above keep whatever shader quality is already set.
		if(SystemInfo.graphicsShaderLevel < 30)
		{
			shaderQuality = ShaderLevel.kMedium;
		}


		// Assigned to the field directly, so this skips the 0.5–1 clamp, the resolution change and
		// the event. For example, 500 DPI gives 0.46, below the range SetScreenScale allows, and
		// the value takes effect on the next ApplyScreenSize.
		_screenScale = CalculateDefaultScreenSize();

	}
}
