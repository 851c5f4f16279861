/*
 * Drives an atmosphere shell around a planet. Awake creates the material that Setup and the render
 * callback write into. Setup scales the shell, rebuilds a 32 by 32 lookup texture from three
 * gradients and the nebula fog hue, and sets the scattering values. Before each camera render,
 * UpdateShader passes the horizon depth and centre position. OnDestroy frees the texture and
 * material this component created.
 */
using UnityEngine;

[ExecuteInEditMode]
public class Atmosphere : MonoBehaviour {
	public Shader shader;
	public float atmosphereFalloffOutside = 3;
	public float atmosphereScatteringMie = 0.5f;
	public float atmosphereScatteringRayleigh = 4f;
	/// <summary>
	/// This value becomes the texture alpha where the lighting colour has zero grayscale, rising to
	/// 1 at full grayscale.
	/// </summary>
	public float atmosphereNightOpacity;
	public float planetRadius = 10f;
	public float atmosphereHeight = 0.5f;

	Renderer meshRenderer;
	Texture2D lut;
	Material myMat;

	void OnDestroy() {
		if(lut != null) {
			GameObject.DestroyImmediate(lut);
			lut = null;
		}
		if(myMat != null) {
			GameObject.DestroyImmediate(myMat);
			myMat = null;
		}
	}

	void Awake() {
		MeshRenderer cache = gameObject.GetComponent<MeshRenderer>();
		// Setup and UpdateShader both write into myMat, so they depend on this having run first.
		myMat = new Material(shader);
		cache.sharedMaterial = myMat;
	}
	/// <summary>
	/// Rows follow the density gradient and columns follow the lighting and twilight gradients.
	/// Each is sampled at i/32, so the positions run from 0 to 31/32 and never reach 1.
	/// </summary>
	Texture2D GetAtmosphereLUT(Gradient density, Gradient lighting, Gradient twilight) {
		Texture2D texture = new Texture2D (32, 32, TextureFormat.ARGB32, false);
		texture.name = "Space.Atmosphere";
		texture.wrapMode = TextureWrapMode.Clamp;
		texture.filterMode = FilterMode.Trilinear;

		NebulaDescriptor nd = NebulaDescriptor.instance;
		HSBColor fogHSB = new HSBColor(nd.data.fogColor);
		HSBColor nightHSB = new HSBColor();

		Color blend = Color.white;
		Color final = Color.white;

		for(int ex = 0; ex < 32; ex++)
		{
			Color density_color = density.Evaluate(ex / 32.0f);

			for(int sun_x = 0; sun_x < 32; ++sun_x)
			{
				Color lighting_color = lighting.Evaluate(sun_x / 32.0f);

				// Work out dimming for star atmospheres
				nightHSB.Set(lighting_color);
				// Saturation and brightness come from the lighting gradient, and the hue is
				// replaced by the fog hue.
				nightHSB.h = fogHSB.h;

				// convert back and apply the hue from the fog color since we've lost it.
				lighting_color = nightHSB.ToColor();

				// Calculate overrideen alpha - white daylight, original fog color dawn/dusk, dark at night.
				lighting_color.a = Mathf.Lerp(atmosphereNightOpacity, 1, lighting_color.grayscale);
				// The twilight colour is mixed over white by its own alpha; an alpha of 0 leaves
				// white, so the multiply below has no effect.
				blend = AlphaBlend(Color.white, twilight.Evaluate(sun_x / 32.0f));
				final = BlendRGB(density_color * lighting_color, blend);
				// Lifting each channel by 0.01 keeps a black result from being stored as exact
				// zero.
				final.r += 0.01f;
				final.g += 0.01f;
				final.b += 0.01f;
				texture.SetPixel(sun_x, ex, final);
			}
		}

		// The texture is uploaded with mipmaps and made unreadable on the CPU, so it cannot be
		// edited with SetPixel afterwards.
		texture.Apply(true, true);
		return texture;

	}

	Color BlendRGB(Color a, Color b) {
		a.r = a.r * b.r;
		a.g = a.g * b.g;
		a.b = a.b * b.b;
		return a;
	}
	Color AlphaBlend(Color a, Color b) {
		a.r = Mathf.Lerp(a.r, b.r, b.a);
		a.g = Mathf.Lerp(a.g, b.g, b.a);
		a.b = Mathf.Lerp(a.b, b.b, b.a);
		return a;
	}

	public void Setup(float atmoHeight, Gradient density, Gradient lighting, Gradient twilight) {
		atmosphereHeight = atmoHeight;
		// For example, an atmoHeight of 0.5 gives a uniform scale of 1.05.
		float atmoSize =   1 + atmosphereHeight*0.1f;
		transform.localScale = atmoSize.asVector3();

		// The earlier texture is destroyed first so that repeated Setup calls do not pile up
		// textures.
		if(lut != null) {
			DestroyImmediate(lut);
			lut = null;
		}

		lut = GetAtmosphereLUT(density, lighting, twilight);

		myMat.SetTexture("atmosphereTexture", lut);

		// turn into the old values
		// Start from 0 , higher equals more mie
		float g = -(1 - (1 / Mathf.Pow(10f, atmosphereScatteringMie * 5)));
		Vector4 resultMie = new Vector4(g * 2, 1 - (g * g), 1 + (g * g), 1.5f);

		// Start from 0, higher less rayleigh
		Vector2 resultRayleigh = new Vector2(0, atmosphereScatteringRayleigh);

		myMat.SetVector("mieValues", resultMie);
		myMat.SetVector("rayleighValues", resultRayleigh);

		// this is the same value;
		myMat.SetFloat("atmosphereFalloff", atmosphereFalloffOutside);
	}

	/// <summary>
	/// This is the tangent length from a point to a sphere. A radius of 3 at a distance of 5 gives
	/// 4, and a point inside or on the sphere gives 0.
	/// </summary>
	float DistanceToHorizon(float radius, float distanceToCentre) {
		if(distanceToCentre > radius)
		{
			return Mathf.Sqrt(distanceToCentre*distanceToCentre - radius*radius);
		}
		return 0;
	}
	void CalculateHorizonAtmosphereDepth(float surfaceRadius, float atmosphereRadius, float distance, out float surfaceDepth, out float atmosphereDepth)
	{
		float d1 = DistanceToHorizon(surfaceRadius, distance);
		// The result equals sqrt(R² − r²), the horizon distance from the atmosphere's edge. For r
		// = 10 and R = 10.5 it is about 3.2.
		float d2 = Mathf.Sin(Mathf.Acos(surfaceRadius/atmosphereRadius))*atmosphereRadius;
		float d3 = Mathf.Min(d1, d2);

		surfaceDepth = Mathf.Max(d3, atmosphereRadius - surfaceRadius);
		atmosphereDepth = d2+d3;
	}
	void OnWillRenderObject()
	{
		UpdateShader();
	}

	void UpdateShader() {
		// The method returns early when no sun exists or when it is called outside a camera's
		// render.
		if(!SunLight.exists || Camera.current == null) return;
		//Update shader constantly to account for changes in star color/position

		Vector3 planetPosition = transform.position;
		// A world x scale of 20 with a planetRadius of 10 gives 2, so both radii below are in
		// world units.
		float planetSizeMod = transform.lossyScale.x / planetRadius;

		Vector3 camPos = Camera.current.transform.position;
		float distanceToPlanetFromCam = (camPos - planetPosition).magnitude;

		// Calculate atmosphere depth and height
		float surfaceDepth;
		float atmosphereDepth;
		CalculateHorizonAtmosphereDepth(planetRadius*planetSizeMod, (atmosphereHeight+planetRadius)*planetSizeMod, distanceToPlanetFromCam, out surfaceDepth, out atmosphereDepth);
		myMat.SetFloat("maxDepth", atmosphereDepth);

		// Set the planet parameters
		myMat.SetVector("centrePosition", planetPosition);

		// The queue is set on every render to 3002, after Unity's Transparent queue of 3000.
		myMat.renderQueue = 3002;
	}
}
