/*
 * Keeps one shared quality Level covering image effects, shader tier, screen scale, LOD bias and
 * flotsam, and adapts it to the measured frame rate. The static currentLevel is built lazily by
 * Init from total memory, the graphics API and an optional server JSON profile. ApplyLevel then
 * pushes it to every registered LODCamera, to QualityManager, to QualitySettings and to the
 * flotsam object. Update measures FPS over windows of 31 frames and, unless the mode is Manual,
 * calls ReduceLevel or IncreaseLevel, each of which changes one setting per call in a fixed order.
 * Level also reads and writes itself as JSON.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using TelveVia;
using UnityStandardAssets.ImageEffects;

public class PerformanceManager : SingletonMonoBehaviour<PerformanceManager, CreateOnRequest>
{		
	private const float minDPI = 140;
	/// <summary>
	/// Lower bound for screen scale; the debug UI clamps its scale buttons to the range from this
	/// value to 1.
	/// </summary>
	public const float minScreenScale = 0.50f;
	
	/// <summary>
	/// FPS band: a window below 24 counts as slow and one above 29.5 as fast; a window in between
	/// leaves both counters unchanged.
	/// </summary>
	private const float targetMinFPS = 24;
	private const float targetMaxFPS = 29.5f;
	
	public enum AutoMode
	{
		Auto,
		ScreenSizeOnly,
		Manual
	}
	
	public List<LODCamera> cameras = new List<LODCamera>();
	
	public AutoMode autoMode;
	
	public float FPS;
	
	/// <summary>
	/// Frame count and elapsed seconds for the current measuring window; both reset to zero when
	/// the window closes.
	/// </summary>
	private int frames;
	private float accumulatedTime;
	/// <summary>
	/// Consecutive slow or fast windows; a window on one side resets the counter for the other
	/// side.
	/// </summary>
	private int cyclesUnder;
	private int cyclesOver;
	/// <summary>
	/// A window closes when frames exceeds this, so after 31 frames.
	/// </summary>
	private float updateFrames = 30;
	/// <summary>
	/// Seconds during which Update skips measuring. It is set to 2 on enable, to 1 after each
	/// automatic change, and to 3 when the shader tier moves between kLow and kMedium.
	/// </summary>
	private float delayUntilTrack = 2f;
	
	/// <summary>
	/// Backing store for currentLevel; it is static, so the level exists and can be read before any
	/// instance has started.
	/// </summary>
	static Level _currentLevel;
	
	/// <summary>
	/// Pairs device info with a Level under the JSON keys "model" and "type".
	/// </summary>
	public class DeviceProfile : JsonSerializable.ISerializable
	{	
		public QualityManager.DeviceInfo deviceInfo;
		public Level level;
		
		public void Serialize(JsonSerializable.IStreamSerializer s)
		{
			s.Serialize("model", ref deviceInfo);
			s.Serialize("type", ref level);
		}
	}
	
	
	/// <summary>
	/// One complete set of quality settings; the field defaults are the full-quality starting point
	/// that Init lowers per memory tier.
	/// </summary>
	public class Level : JsonSerializable.ISerializable
	{		
		public int revision;
		public AssetBundleManager.BundleVariantLevel bundleVariantLevel;
		public string textureCompressionVariant;
		public AutoMode automode;
		public float FPS;
		
		public float suggestedScreenScale = 1.0f;
		public float lodBias = 1.0f;
		public bool lensEnabled = true;
		public int lensIteration = 4;
		public bool aberationEnabled = true;
		public bool aberationBlurEnabled = true;
		public bool offScreenEnabled = true;
		public OffScreenParticleCamera.Factor offScreenFactor = OffScreenParticleCamera.Factor.Quarter;
		public bool alphaFogEnabled = true;
		public QualityManager.ShaderLevel shaderLevel = QualityManager.ShaderLevel.kHigh;
		public bool distortionEnabled = true;
		public bool flotsam = true;

		public Level()
		{
			// The compression variant is taken from QualityManager when the Level is created;
			// loading replaces it only when the JSON sets overloadTextureCompression.
			textureCompressionVariant = QualityManager.GetAndroidCompressionVariant();
		}
		
		public void Serialize(JsonSerializable.IStreamSerializer s)
		{
			if(s.isSaving)
			{
				// Saving always stamps revision 1, so a loaded file with a lower revision is
				// treated as an older layout below.
				revision = 1;

				// FPS at save time comes from the manager. For example, a save at 45 FPS with
				// scale 0.6 stores 0.7, while a save at 25 FPS keeps 0.6.
				FPS = SingletonMonoBehaviour<PerformanceManager, CreateOnRequest>.instance.FPS;
	
				// Screen scale at least 70% when performance is good
				if(FPS > 30 && suggestedScreenScale < 0.7f)
				{
					suggestedScreenScale = 0.7f;
				}
			}

			s.Serialize("rev", ref revision);
			
			s.Serialize("screenScale", ref suggestedScreenScale);
			s.Serialize("lodBias", ref lodBias);
			
			s.Serialize("lensOn", ref lensEnabled);
			s.Serialize("lensIter", ref lensIteration);
			
			s.Serialize("aberationOn", ref aberationEnabled);
			s.Serialize("aberationBlurOn", ref aberationBlurEnabled);
			s.Serialize("distortionEnabled", ref distortionEnabled);
			
			s.Serialize("offscreenEnabled", ref offScreenEnabled);
			s.SerializeEnum<OffScreenParticleCamera.Factor>("offscreenFactor", ref offScreenFactor);
			
			s.Serialize("alphaFogEnabled", ref alphaFogEnabled);
			s.SerializeEnum<QualityManager.ShaderLevel>("shaderLevel", ref shaderLevel);
			s.SerializeEnum<AssetBundleManager.BundleVariantLevel>("bundleVariantLevel", ref bundleVariantLevel);
			s.Serialize("flotsam", ref flotsam);
			// The local flag starts false, so saving writes false but still writes the format;
			// loading reads the format only when the JSON flag is true.
			bool overloadTextureCompression = false;
			s.Serialize("overloadTextureCompression", ref overloadTextureCompression);
			if (s.isSaving || overloadTextureCompression)
			{
				s.Serialize("textureCompressionFormat", ref textureCompressionVariant);
			}
			
			s.SerializeEnum<AutoMode>("automode", ref automode);

			s.Serialize("FPS", ref FPS);

			// Both resolutions are written on save only and are never read back on load.
			if(s.isSaving)
			{
				Vector2 res = new Vector2(
					QualityManager.instance.originalResolution.width,
					QualityManager.instance.originalResolution.height);
				s.Serialize("device_res", ref res);
				
				res.x = Screen.width;
				res.y = Screen.height;
				s.Serialize("current_res", ref res);
			}
			
			if(s.isLoading)
			{
				// Profiles below revision 1 have no separate distortion value, so distortion
				// copies the aberration setting.
				if(revision < 1)
				{
					distortionEnabled = aberationEnabled;
				}
			}
		}
	}

	/// <summary>
	/// Number of frames between the last two drops in managed heap size that Update saw; the debug
	/// UI shows it.
	/// </summary>
	public float framesSinceGC;
	long totalMem = 0;

	int lastGCFrame;
	
	public void ReceivedMemoryWarning(string message)
	{
		string system = Account.Instance.character.location.system;
		string place = Account.Instance.character.location.place;
		// The event value joins the character's current system and place with an underscore.
		new TalreRia.CustomEvent(this, "performance").Category("memory_warning").Value(system + "_"+ place).Send();
	}	
	
	public void RegisterCamera(LODCamera c)
	{
		// A new camera gets the current level at once, so it matches the cameras already
		// registered.
		cameras.Add(c);
		c.Apply(currentLevel);
	}
	
	public void UnregisterCamera(LODCamera c)
	{
		cameras.Remove(c);
	}

	/// <summary>Get the current application of performance manager.</summary>
	/// <remarks>
	/// When called, the global level is guaranteed not null.
	/// </remarks>
	public static Level currentLevel
	{
		get
		{
			// Lazy initialization means the getter never returns null, even before Start runs.
			if(_currentLevel == null)
			{
				Init();
			}

			return _currentLevel;
		}
		private set
		{
			_currentLevel = value;
		}
	}

	public static bool IsLowMemory
	{
		// systemMemorySize is in megabytes; this uses the same 700 MB threshold as Init's low
		// tier.
		get { return SystemInfo.systemMemorySize < 700;  }
	}

	void OnEnable()
	{
		// Each enable starts measuring again from zero after a 2 s pause.
		delayUntilTrack = 2f;
		cyclesOver = 0;
		cyclesUnder = 0;
		accumulatedTime = 0;
		frames = 0;
	}
	
	public void CaptureLevel(Level l)
	{
		// Reads the live state of the effect components on SpaceCamera's camera into l. If a
		// component is missing, its fields keep their old values, except aberration, which reads
		// as off.
		Camera cam = SpaceCamera.instance.cam;
		
		VignetteAndChromaticAberration aberation = cam.GetComponent<VignetteAndChromaticAberration>();
		LensDirtiness lens = cam.GetComponent<LensDirtiness>();
		OffScreenParticleCamera offscreen = cam.GetComponent<OffScreenParticleCamera>();
		AlphaSortedGlobalFog alphaFog = cam.GetComponent<AlphaSortedGlobalFog>();
		DistortionImageEffect distortion = cam.GetComponent<DistortionImageEffect>();

		l.shaderLevel = QualityManager.instance.shaderQuality;
		l.aberationEnabled = aberation != null ? aberation.enabled : false;
		// Blur counts as on only when the aberration blur amount is above zero.
		l.aberationBlurEnabled = aberation != null ? aberation.blur > 0 : false;
		
		if(distortion != null)
		{
			l.distortionEnabled = distortion.enabled;
		}

		if(lens != null)
		{
			l.lensEnabled = lens.enabled;
			l.lensIteration = lens.Iterations;
		}
		
		if(offscreen != null)
		{
			l.offScreenFactor = offscreen.factor;
			l.offScreenEnabled = offscreen.enabled;
		}

		if(alphaFog != null)
		{
			l.alphaFogEnabled = alphaFog.enabled;
		}

		l.bundleVariantLevel = AssetBundleManager.variantLevel;

		l.suggestedScreenScale = QualityManager.instance.screenScale;
		l.lodBias = QualitySettings.lodBias;
	}

	/// <summary>
	/// Applies a level.
	/// If level is null, then it is assumed you just want to reapply 
	/// the current level specs
	/// </summary>
	/// <param name="l">The Level to be applied, or null for current</param>
	/// <param name="applyScreenSize">
	/// Allows to set or skip applying the screen resolution information to the level.
	/// </param>
	/// <param name="applyNonDynamic">The Level to be applied, or not, for non dynamic fields (currently bundleVariantLevel and automode</param>
	public void ApplyLevel(Level l = null, bool applyScreenSize = true, bool applyNonDynamic = false)
	{
		if(l == null)
		{
			// With a null argument, the overrides below write into currentLevel itself.
			l = currentLevel;
		}

		// Start passes true, so the bundle variant and autoMode come from the level; the other
		// calls here leave them unchanged.
		if(applyNonDynamic)
		{
			AssetBundleManager.variantLevel = l.bundleVariantLevel;
			autoMode = l.automode;
		}
		
		// Very low end will start with all disabled
		if(AssetBundleManager.variantLevel == AssetBundleManager.BundleVariantLevel.ld || IsLowMemory)
		{
			// This writes into the Level object itself. On a low-memory device with a variant
			// other than ld, any feature IncreaseLevel turns on is switched off again here during
			// the same apply.
			l.aberationEnabled = false;
			l.aberationBlurEnabled = false;
			l.alphaFogEnabled = false;
			l.distortionEnabled = false;
			l.lensEnabled = false;
			l.flotsam = false;
			l.offScreenEnabled = false;
			l.lensEnabled = false;
			l.offScreenEnabled = false;
			l.shaderLevel = QualityManager.ShaderLevel.kLow;
			l.lodBias = 1.0f;
		}
		
		QualityManager.instance.shaderQuality = l.shaderLevel;

		for(int i = 0; i < cameras.Count; ++i)
		{
			cameras[i].Apply(l);
		}
		
		if(applyScreenSize)
		{
			QualityManager.instance.SetScreenScale(l.suggestedScreenScale, true);
		}

		// lodBias is clamped to the range 0 to 1 before use, so a level value of 1.5 becomes 1.
		QualitySettings.lodBias = Mathf.Clamp01(l.lodBias);
		
		FlotsamDescriptor flotsam = FlotsamDescriptor.instance;
		if(flotsam != null)
		{
			// The GameObject is toggled only when its active state differs from the level.
			if(flotsam.isActiveAndEnabled != l.flotsam)
			{
				flotsam.gameObject.SetActive(l.flotsam);
			}
		}
	}

	void Start()
	{
		// The currentLevel getter may already have run Init, so Init runs here only if it has not.
		if(_currentLevel == null)
		{
			Init();
		}
		
		ApplyLevel(currentLevel, true, true);
	}

	private static void Init()
	{
		_currentLevel = new Level();

		// Total Ram Memory in Mb
		int gen = 3; //HIGH
		// gen is fixed at 1 and drops to 0 below 700 MB of RAM, so devices get the medium block or
		// the low block below.
		gen = 1; // MIDRANGE
		
		if(SystemInfo.systemMemorySize < 700)
		{
			gen = 0; // LOW
		}
		
		if(gen == 2)
		{
			_currentLevel.aberationBlurEnabled = false;
			_currentLevel.aberationEnabled = true;
			_currentLevel.lensEnabled = true;
			_currentLevel.lensIteration = 4;
			_currentLevel.offScreenFactor = OffScreenParticleCamera.Factor.Quarter;
			_currentLevel.shaderLevel = QualityManager.ShaderLevel.kHigh;
		}
		
		if(gen == 1)
		{
			_currentLevel.aberationBlurEnabled = false;
			_currentLevel.aberationEnabled = false;
			_currentLevel.lensEnabled = false;
			_currentLevel.offScreenFactor = OffScreenParticleCamera.Factor.Eighth;
			_currentLevel.shaderLevel = QualityManager.ShaderLevel.kMedium;
			_currentLevel.distortionEnabled = false;
		}
		
		if(gen == 0)
		{
			_currentLevel.aberationBlurEnabled = false;
			_currentLevel.aberationEnabled = false;
			_currentLevel.flotsam = false;
			_currentLevel.lensEnabled = false;
			_currentLevel.offScreenEnabled = false;
			_currentLevel.alphaFogEnabled = false;
			_currentLevel.shaderLevel = QualityManager.ShaderLevel.kLow;
			_currentLevel.distortionEnabled = false;
			_currentLevel.lodBias = 1.0f;
		}

		if(gen > 2)
		{
			_currentLevel.aberationBlurEnabled = true;
			_currentLevel.aberationEnabled = true;
			_currentLevel.lensEnabled = true;
			_currentLevel.lensIteration = 4;
			_currentLevel.offScreenFactor = OffScreenParticleCamera.Factor.Quarter;
			_currentLevel.shaderLevel = QualityManager.ShaderLevel.kExtreme;
		}
		

		// The default scale from QualityManager is kept only when a server profile exists;
		// otherwise it is replaced with 0.75 below.
		_currentLevel.suggestedScreenScale = QualityManager.instance.CalculateDefaultScreenSize();
		_currentLevel.bundleVariantLevel = AssetBundleManager.BundleVariantLevel.hd;
		// OpenGL ES 2.0 devices get the ld variant. ApplyLevel then strips effects, and
		// IncreaseLevel and ReduceLevel do nothing.
		if (SystemInfo.graphicsDeviceVersion.Contains("OpenGL ES 2.0"))
		{
			_currentLevel.bundleVariantLevel = AssetBundleManager.BundleVariantLevel.ld;
		}

		if(ConfigFromServer.Instance != null && ConfigFromServer.Instance.performanceJson != null)
		{
			// The server JSON is read through Level.Serialize with kReplace, so the revision
			// fallback and the texture compression flag apply.
			JsonSerializable.Deserialize(_currentLevel, 
				ConfigFromServer.Instance.performanceJson, 
				JsonSerializable.ListMode.kReplace);
		}
		else
		{
			// initial scale
			_currentLevel.suggestedScreenScale = 0.75f;
            QualityManager.instance.SetScreenScale(0.75f, false);
		}
	}
	
	void Update()
	{
		// The heap size is sampled without forcing a collection; a drop from the previous frame's
		// sample is counted as a GC.
		long total = GC.GetTotalMemory(false);

		if(total < totalMem)
		{
			framesSinceGC = Time.frameCount - lastGCFrame;
			lastGCFrame = Time.frameCount;
		}

		totalMem = total;

		if (delayUntilTrack > 0)
		{
			delayUntilTrack -= Time.deltaTime;
			return;
		}

		frames++;
		accumulatedTime += Time.deltaTime;
			
		// Example: 31 frames that take 1.55 s give 31 / 1.55 = 20 FPS, which is below 24, so
		// cyclesUnder increases.
		if(frames > updateFrames)
		{
			FPS = frames / accumulatedTime;			
			frames = 0;
			accumulatedTime = 0;
			
			if(FPS < targetMinFPS)
			{
				cyclesOver = 0;
				cyclesUnder++;
			}
			else if (FPS > targetMaxFPS)
			{			
				cyclesUnder = 0;
				cyclesOver++;
			}
		
			// Four slow windows in a row (cyclesUnder > 3) trigger one reduction and a 1 s pause.
			// Only Manual is checked, so ScreenSizeOnly adapts just like Auto here.
			if(cyclesUnder > 3 && autoMode != AutoMode.Manual)
			{
				cyclesUnder = 0;
				delayUntilTrack = 1f;
				
				if(autoMode != AutoMode.Manual)
				{
					ReduceLevel();
				}
			}
			
			if(cyclesOver > 3 && autoMode != AutoMode.Manual)
			{
				delayUntilTrack = 1f;
				cyclesOver = 0;
				if(autoMode != AutoMode.Manual)
				{
					IncreaseLevel();
					ApplyLevel();
				}
			}	
		}
	}
	
	public bool IncreaseOffScreen()
	{
		// Steps the factor Eighth → Quarter → Half → Full and returns false at Full. It changes
		// only the level, so callers must call ApplyLevel.
		if(currentLevel.offScreenFactor == OffScreenParticleCamera.Factor.Full)
            return false;

		if(currentLevel.offScreenFactor == OffScreenParticleCamera.Factor.Eighth)
		{
			currentLevel.offScreenFactor = OffScreenParticleCamera.Factor.Quarter;
		}
		else if(currentLevel.offScreenFactor == OffScreenParticleCamera.Factor.Quarter)
		{
			currentLevel.offScreenFactor = OffScreenParticleCamera.Factor.Half;
		}
		else if(currentLevel.offScreenFactor == OffScreenParticleCamera.Factor.Half)
		{
			currentLevel.offScreenFactor = OffScreenParticleCamera.Factor.Full;
		}

        return true;
	}

	public bool ReduceOffScreen()
	{
		// Steps the factor Full → Half → Quarter → Eighth and returns false at Eighth; callers
		// apply the change.
		if(currentLevel.offScreenFactor == OffScreenParticleCamera.Factor.Eighth)
			return false;

		if(currentLevel.offScreenFactor == OffScreenParticleCamera.Factor.Quarter)
		{
			currentLevel.offScreenFactor = OffScreenParticleCamera.Factor.Eighth;
		}
		else if(currentLevel.offScreenFactor == OffScreenParticleCamera.Factor.Half)
		{
			currentLevel.offScreenFactor = OffScreenParticleCamera.Factor.Quarter;
		}
		else if(currentLevel.offScreenFactor == OffScreenParticleCamera.Factor.Full)
		{
			currentLevel.offScreenFactor = OffScreenParticleCamera.Factor.Half;
		}

        return true;
	}
	
	public bool IncreaseShader()
	{
		// Steps the tier up one level and returns false at kExtreme. Moving from kLow to kMedium
		// also pauses measuring for 3 s; callers apply the change.
		if(currentLevel.shaderLevel == QualityManager.ShaderLevel.kExtreme)
			return false;
		
		if(currentLevel.shaderLevel == QualityManager.ShaderLevel.kLow)
		{
			delayUntilTrack = 3f;
			currentLevel.shaderLevel = QualityManager.ShaderLevel.kMedium;
		}
		else if(currentLevel.shaderLevel == QualityManager.ShaderLevel.kMedium)
		{
			currentLevel.shaderLevel = QualityManager.ShaderLevel.kHigh;
		}
		else if(currentLevel.shaderLevel == QualityManager.ShaderLevel.kHigh)
		{
			currentLevel.shaderLevel = QualityManager.ShaderLevel.kExtreme;
		}

        return true;
	}

	public bool ReduceShader()
	{
		// Steps the tier down one level and returns false at kLow; moving from kMedium to kLow
		// pauses measuring for 3 s.
		if(currentLevel.shaderLevel == QualityManager.ShaderLevel.kLow)
			return false;
		
		if(currentLevel.shaderLevel == QualityManager.ShaderLevel.kExtreme)
		{
			currentLevel.shaderLevel = QualityManager.ShaderLevel.kHigh;
		}
		else if(currentLevel.shaderLevel == QualityManager.ShaderLevel.kHigh)
		{
			currentLevel.shaderLevel = QualityManager.ShaderLevel.kMedium;
		}
		else if(currentLevel.shaderLevel == QualityManager.ShaderLevel.kMedium)
		{
			delayUntilTrack = 3f;
			currentLevel.shaderLevel = QualityManager.ShaderLevel.kLow;
		}

        return true;
	}

	public void ReduceLevel()
	{
		// Each call lowers one setting, applies it and returns, in a fixed order: lens iterations,
		// aberration blur, extreme shader, the offscreen factor, then single features. When
		// nothing is left to lower, the call changes nothing.
		if(AssetBundleManager.variantLevel == AssetBundleManager.BundleVariantLevel.ld)
			return;

		if(currentLevel.lensEnabled == true && currentLevel.lensIteration > 2)
		{
			currentLevel.lensIteration = 2;
			ApplyLevel();
			return;
		}
			
		if(currentLevel.aberationEnabled && currentLevel.aberationBlurEnabled)
		{
			currentLevel.aberationBlurEnabled = false;
			ApplyLevel();
			return;
		}
		
		if(currentLevel.shaderLevel == QualityManager.ShaderLevel.kExtreme)
		{
			currentLevel.shaderLevel = QualityManager.ShaderLevel.kHigh;
			ApplyLevel();
			return;
		}
		
		// If there are more levels left to reduce, reduce.
		if(ReduceOffScreen())
		{
			ApplyLevel();
		}
		else
		{
			// This branch runs only once the offscreen factor is already Eighth; the remaining
			// features are then switched off one per call.
			if(currentLevel.aberationEnabled)
			{
				currentLevel.aberationEnabled = false;
				ApplyLevel();
				return;
			}
						
			if(currentLevel.shaderLevel == QualityManager.ShaderLevel.kHigh)
			{
				currentLevel.shaderLevel = QualityManager.ShaderLevel.kMedium;
				ApplyLevel();
				return;
			}
			
			if(currentLevel.distortionEnabled)
			{
				currentLevel.distortionEnabled = false;
				ApplyLevel();
				return;
			}
			
			if(currentLevel.lensEnabled)
			{
				currentLevel.lensEnabled = false;
				ApplyLevel();
				return;
			}

			if(currentLevel.offScreenEnabled == true)
			{
				currentLevel.offScreenEnabled = false;
				ApplyLevel();
				return;
			}
			
			if(currentLevel.alphaFogEnabled == true)
			{
				currentLevel.alphaFogEnabled = false;
				ApplyLevel();
				return;
			}
			
			if(currentLevel.flotsam == true)
			{
				currentLevel.flotsam = false;
				ApplyLevel();
				return;
			}
		}
	}
	

	public void IncreaseLevel()
	{
		// Restores settings one per call, in roughly the reverse order of ReduceLevel. Lens comes
		// back at 2 iterations and aberration without blur; full lens quality is restored last.
		if(AssetBundleManager.variantLevel == AssetBundleManager.BundleVariantLevel.ld)
			return;

		// Flotsam and Fogs 
		if(currentLevel.flotsam == false)
		{
			currentLevel.flotsam = true;
			ApplyLevel();
			return;
		}
		else if(currentLevel.alphaFogEnabled == false)
		{
			currentLevel.alphaFogEnabled = true;
			ApplyLevel();
			return;
		}
		else if(currentLevel.offScreenEnabled == false)
		{
			currentLevel.offScreenEnabled = true;
			ApplyLevel();
			return;
		}
		else if(currentLevel.shaderLevel == QualityManager.ShaderLevel.kLow)
		{
			currentLevel.shaderLevel = QualityManager.ShaderLevel.kMedium;
			ApplyLevel();
			return;
		}
		else if (currentLevel.lensEnabled == false)
		{
			currentLevel.lensEnabled = true;
			currentLevel.lensIteration = 2;
			ApplyLevel();
			return;
		}
		else if(currentLevel.distortionEnabled == false)
		{
			currentLevel.distortionEnabled = true;
			ApplyLevel();
			return;
		}
		else if(currentLevel.shaderLevel == QualityManager.ShaderLevel.kMedium)
		{
			currentLevel.shaderLevel = QualityManager.ShaderLevel.kHigh;
			ApplyLevel();
			return;
		}
		else if(currentLevel.aberationEnabled == false)
		{
			currentLevel.aberationEnabled = true;
			currentLevel.aberationBlurEnabled = false;
			ApplyLevel();
			return;
		}
		else if (currentLevel.offScreenFactor == OffScreenParticleCamera.Factor.Eighth)
		{
			// Only Eighth → Quarter happens here; once the factor is above Eighth this branch is
			// skipped, so the aberration blur step can be reached.
			if (IncreaseOffScreen())
			{
				ApplyLevel();
				return;
			}
		}
		else if(currentLevel.aberationBlurEnabled == false)
		{
			currentLevel.aberationBlurEnabled = true;
			ApplyLevel();
			return;
		}
		else if (currentLevel.lensIteration == 2)
		{
			currentLevel.lensIteration = 4;
			ApplyLevel();
			return;
		}
	}
}
