/*
 * Switches the image effects on this camera's GameObject to match a PerformanceManager quality
 * level. The camera registers itself with the manager while enabled, and the manager calls Apply
 * with a Level. Awake must run before Apply, because Apply reads the cached component references.
 */
using UnityEngine;

using UnityStandardAssets.ImageEffects;

public class LODCamera : MonoBehaviour
{
	VignetteAndChromaticAberration vignette;
	LensDirtiness lensDirt;
	OffScreenParticleCamera offScreenParticles;
	StencilCapture stencil;
	Bloom bloom; 
	AlphaSortedGlobalFog asgfog; 
	Camera cam; 
	Fisheye fisheye; 
	DistortionImageEffect die;
	
	void OnEnable()
	{
		// Registration lasts only while the component is enabled.
		PerformanceManager.instance.RegisterCamera(this);
	}

	void OnDisable()
	{
		// Unregistering is skipped when no manager exists.
		if (PerformanceManager.exists)
			PerformanceManager.instance.UnregisterCamera(this);
	}
	
	void Awake()
	{
		// Any effect not attached stays null, and Apply checks each one before use, except cam.
		vignette = GetComponent<VignetteAndChromaticAberration>();
		lensDirt = GetComponent<LensDirtiness>();
		offScreenParticles = GetComponent<OffScreenParticleCamera>();
		stencil = GetComponent<StencilCapture>();
		bloom = GetComponent<Bloom>(); 
		asgfog = GetComponent<AlphaSortedGlobalFog>(); 
		cam = GetComponent<Camera>(); 
		fisheye = GetComponent<Fisheye>(); 
		die = GetComponent<DistortionImageEffect>(); 
	}

	public void Apply(PerformanceManager.Level l)
	{
		// The Basic variant turns every effect off and drops the depth texture, whatever the other
		// level flags say.
		if (l.bundleVariantLevel == AssetBundleManager.VariantLevel.Basic)
		{
			if (vignette != null)				
			vignette.enabled = false;
			if (lensDirt != null)			
			lensDirt.enabled = false;
			if (bloom != null)				
			bloom.enabled = false;
			if (offScreenParticles != null)
			offScreenParticles.enabled = false;
			if (asgfog != null)				
			asgfog.enabled = false;
			if (fisheye != null)				
			fisheye.enabled = false;
			if (die != null)				
			die.enabled = false; 
			cam.depthTextureMode = DepthTextureMode.None; 
		}
		else
		{
			if (vignette != null)
			{
				vignette.enabled = l.aberationEnabled;
				vignette.blur = l.aberationBlurEnabled ? 0.5f : 0f;
			}
			if (lensDirt != null)
			{
				lensDirt.enabled = l.lensEnabled;
				lensDirt.Iterations = l.lensIteration;
				// The stencil pass follows the lens setting, and it is only updated when lens dirt
				// is present.
				if (stencil != null)
				stencil.enabled = l.lensEnabled;
			}
			if (bloom != null)
			{
				bloom.enabled = l.lensEnabled;
				// For example, an iteration count of 3 selects High quality, while 2 selects
				// Cheap.
				bloom.quality = l.lensIteration > 2 ? Bloom.BloomQuality.High : Bloom.BloomQuality.Cheap; 
			}
			if (offScreenParticles != null)
			{
				offScreenParticles.factor = l.offScreenFactor;
				offScreenParticles.enabled = l.offScreenEnabled;
			}
			if (die != null)				
			die.enabled = l.distortionEnabled; 
			if (asgfog != null)				
			asgfog.enabled = l.alphaFogEnabled;
			// Fisheye is driven by the fog flag, not by a flag of its own.
			if (fisheye != null)				
			fisheye.enabled = l.alphaFogEnabled;

			// A depth texture is requested only when fog or off-screen particles are on, since
			// those are the effects here that need it.
			cam.depthTextureMode = (!l.alphaFogEnabled && !l.offScreenEnabled) ? DepthTextureMode.None : DepthTextureMode.Depth; 
		}
	}
}
