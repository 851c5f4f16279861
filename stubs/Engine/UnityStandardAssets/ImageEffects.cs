// Stand-in for Unity's Standard Assets image effects (UnityStandardAssets.ImageEffects): plain camera components that
// keep their settings; no image is processed.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	[ExecuteInEditMode]
	[RequireComponent(typeof(Camera))]
	public class PostEffectsBase : MonoBehaviour
	{
		protected bool supportHDRTextures = true;
		protected bool supportDX11;
		protected bool isSupported = true;

		public virtual bool CheckResources()
		{
			return isSupported;
		}

		public bool CheckSupport()
		{
			return CheckSupport(false);
		}

		/// <summary>
		/// Ignores needDepth and the device, unlike the Standard Assets version, which checks
		/// hardware support and turns on the camera's depth texture when needDepth is true.
		/// </summary>
		public bool CheckSupport(bool needDepth)
		{
			return isSupported;
		}

		/// <summary>
		/// Does not test s.isSupported or set DontSave hide flags on the new material, as the
		/// Standard Assets version does.
		/// </summary>
		protected Material CheckShaderAndCreateMaterial(Shader s, Material m2Create)
		{
			if (s == null)
			{
				enabled = false;
				return null;
			}
			if (m2Create != null && m2Create.shader == s)
			{
				return m2Create;
			}
			return new Material(s);
		}
	}

	public class VignetteAndChromaticAberration : PostEffectsBase
	{
		public enum AberrationMode
		{
			Simple = 0,
			Advanced = 1
		}

		public AberrationMode mode = AberrationMode.Simple;
		public float intensity = 0.036f;
		public float chromaticAberration = 0.2f;
		public float axialAberration = 0.5f;
		public float blur;
		public float blurSpread = 0.75f;
		public float luminanceDependency = 0.25f;
		public float blurDistance = 2.5f;
	}

	public class Bloom : PostEffectsBase
	{
		public enum LensFlareStyle
		{
			Ghosting = 0,
			Anamorphic = 1,
			Combined = 2
		}

		public enum TweakMode
		{
			Basic = 0,
			Complex = 1
		}

		public enum HDRBloomMode
		{
			Auto = 0,
			On = 1,
			Off = 2
		}

		public enum BloomScreenBlendMode
		{
			Screen = 0,
			Add = 1
		}

		public enum BloomQuality
		{
			Cheap = 0,
			High = 1
		}

		public TweakMode tweakMode = TweakMode.Basic;
		public BloomScreenBlendMode screenBlendMode = BloomScreenBlendMode.Add;
		public HDRBloomMode hdr = HDRBloomMode.Auto;
		public float sepBlurSpread = 2.5f;
		public BloomQuality quality = BloomQuality.High;
		public float bloomIntensity = 0.5f;
		public float bloomThreshold = 0.5f;
		public Color bloomThresholdColor = Color.white;
		public int bloomBlurIterations = 2;
		public int hollywoodFlareBlurIterations = 2;
		public float flareRotation;
		public LensFlareStyle lensflareMode = LensFlareStyle.Anamorphic;
		public float hollyStretchWidth = 2.5f;
		public float lensflareIntensity;
		public float lensflareThreshold = 0.3f;
		public float lensFlareSaturation = 0.75f;
		public Color flareColorA = new Color(0.4f, 0.4f, 0.8f, 0.75f);
		public Color flareColorB = new Color(0.4f, 0.8f, 0.8f, 0.75f);
		public Color flareColorC = new Color(0.8f, 0.4f, 0.8f, 0.75f);
		public Color flareColorD = new Color(0.8f, 0.4f, 0f, 0.75f);
	}

	public class Fisheye : PostEffectsBase
	{
		public float strengthX = 0.05f;
		public float strengthY = 0.05f;
	}
}
