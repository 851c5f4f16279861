// Stand-in for the Unity engine: the UnityEngine.Rendering enums that the scripts and the renderers use.
namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode
	{
		Off,
		On,
		TwoSided,
		ShadowsOnly
	}

	public enum LightProbeUsage
	{
		Off,
		BlendProbes,
		UseProxyVolume = 2,
		CustomProvided = 4
	}

	public enum ReflectionProbeUsage
	{
		Off,
		BlendProbes,
		BlendProbesAndSkybox,
		Simple
	}

	public enum ReflectionProbeType
	{
		Cube,
		Card
	}

	public enum ReflectionProbeMode
	{
		Baked,
		Realtime,
		Custom
	}

	public enum ReflectionProbeRefreshMode
	{
		OnAwake,
		EveryFrame,
		ViaScripting
	}

	public enum ReflectionProbeTimeSlicingMode
	{
		AllFacesAtOnce,
		IndividualFaces,
		NoTimeSlicing
	}

	public enum ReflectionProbeClearFlags
	{
		Skybox = 1,
		SolidColor = 2
	}

	public enum BlendMode
	{
		Zero,
		One,
		DstColor,
		SrcColor,
		OneMinusDstColor,
		SrcAlpha,
		OneMinusSrcColor,
		DstAlpha,
		OneMinusDstAlpha,
		SrcAlphaSaturate,
		OneMinusSrcAlpha
	}

	public enum CompareFunction
	{
		Disabled,
		Never,
		Less,
		Equal,
		LessEqual,
		Greater,
		NotEqual,
		GreaterEqual,
		Always
	}

	public enum CullMode
	{
		Off,
		Front,
		Back
	}

	public enum StencilOp
	{
		Keep,
		Zero,
		Replace,
		IncrementSaturate,
		DecrementSaturate,
		Invert,
		IncrementWrap,
		DecrementWrap
	}

	/// <summary>
	/// Unity marks ColorWriteMask with [Flags], but this stub does not, though the values match. So
	/// a mix such as Blue | Green (6) prints as "6", not "Blue, Green".
	/// </summary>
	public enum ColorWriteMask
	{
		Alpha = 1,
		Blue = 2,
		Green = 4,
		Red = 8,
		All = 15
	}

	public enum AmbientMode
	{
		Skybox = 0,
		Trilight = 1,
		Flat = 3,
		Custom = 4
	}

	public enum DefaultReflectionMode
	{
		Skybox,
		Custom
	}

	public enum CameraEvent
	{
		BeforeDepthTexture,
		AfterDepthTexture,
		BeforeDepthNormalsTexture,
		AfterDepthNormalsTexture,
		BeforeGBuffer,
		AfterGBuffer,
		BeforeLighting,
		AfterLighting,
		BeforeFinalPass,
		AfterFinalPass,
		BeforeForwardOpaque,
		AfterForwardOpaque,
		BeforeImageEffectsOpaque,
		AfterImageEffectsOpaque,
		BeforeSkybox,
		AfterSkybox,
		BeforeForwardAlpha,
		AfterForwardAlpha,
		BeforeImageEffects,
		AfterImageEffects,
		AfterEverything
	}
}
