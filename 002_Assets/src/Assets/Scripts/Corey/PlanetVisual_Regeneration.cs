/*
 * Animates planet shader parameters and camera drift with time-driven sine waves. Each frame it
 * clamps sines for water height and overlay height and writes them, with the overlay tint, to
 * every planet renderer. When the object is farther from the world origin than
 * screenShakeDistance, it blends the main camera's LayeredCamShot_Drift between its captured
 * original rotation values and this component's shake values. SetupCam caches the camera, the
 * drift component and the originals, and Update keeps retrying it until a drift component is
 * found.
 */
using UnityEngine;

public class PlanetVisual_Regeneration : MonoBehaviour 
{
    public Renderer[] planetRends;

    [Header("Planet Water Properties")]
    public float waterMax;
    public float waterFrequency;
    public float waterAmplitude;
    public float waterPhase;
    private float waterCurrent;

    [Header("Planet Overlay Properties")]
    public float overlayMax;
    public float overlayFrequency;
    public float overlayAmplitude;
    public float overlayPhase;
    public Color overlayColor;
    private float overlayCurrent;

    [Header("Cam Shake Objects")]
    public float screenShakeDistance;
    private float curDistance;
    public Camera cam;
    [HideInInspector]
    public LayeredCamShot_Drift camDrift;

    [Header("Cam Shake Properties")]
    public float rotAmplitude;
    /// <summary>
    /// This is captured by SetupCam and serves as the zero end of the shake lerp.
    /// </summary>
    private float rotAmpOriginal;
    public Vector3 rotVelocity;
    private Vector3 rotVelOriginal;
    private float screenShake;

    [Header("Cam Shake Wave Properties")]
    public float camFrequency;
    public float camAmplitude;
    public float camPhase;

    private float timer;
	
    void Start ()
    {
        SetupCam();
        SetupPlanetMaterials();
    }

    void SetupPlanetMaterials()
    {
        for (int i = 0; i < planetRends.Length; ++i)
        {
            // Renderer.material gives each renderer its own material instance, so these writes do
            // not touch the shared asset.
            planetRends[i].material.SetColor("_overlay_tint", overlayColor);
        }
    }

	void Update ()
    {
        timer += Time.deltaTime;

        if(planetRends != null)
        {
            // Clamping to [0, waterMax] turns the negative half of the sine into 0. For example,
            // amplitude 2 with max 1 gives 0.5 at sin 0.25 and caps at 1 from sin 0.5 upward.
            waterCurrent = Mathf.Clamp(waterAmplitude * Mathf.Sin(timer * waterFrequency + waterPhase), 0, waterMax);
            overlayCurrent = Mathf.Clamp(overlayAmplitude * Mathf.Sin(timer * overlayFrequency + overlayPhase), 0, overlayMax);

            for (int i = 0; i < planetRends.Length; ++i)
            {
                planetRends[i].material.SetFloat("_water_height", waterCurrent);
                planetRends[i].material.SetFloat("_overlay_max_height", overlayCurrent);
                planetRends[i].material.SetColor("_overlay_tint", overlayColor);
            }
        }

        // Clamp01 keeps the lerp factor between the original and shake values within 0..1.
        // Negative sine values mean no shake.
        screenShake = Mathf.Clamp01(camAmplitude * Mathf.Sin(timer * camFrequency + camPhase));

        if (camDrift != null)
        {
            // Inside the threshold the drift values are left untouched, so they keep whatever was
            // written last.
            if (Vector3.Distance(transform.position, new Vector3(0f, 0f)) > screenShakeDistance)
            {
                camDrift.rotationAmplitude = Mathf.Lerp(rotAmpOriginal, rotAmplitude, screenShake);
				camDrift.rotationVelocity = Vector3.Lerp(rotVelOriginal, rotVelocity, screenShake);
			}
        }
        else
        {
            // Camera.main or its drift component may not exist yet, so setup is retried each frame
            // until camDrift is found.
            SetupCam();
        }
    }

    void SetupCam()
    {
        cam = Camera.main;
        if (cam != null)
        {
            camDrift = cam.GetComponent<LayeredCamShot_Drift>();
            if (camDrift != null)
            {
                // The originals are captured at the moment the drift is found, before this script
                // has written any shake values to it.
                rotVelOriginal = camDrift.rotationVelocity;
                rotAmpOriginal = camDrift.rotationAmplitude;
            }
        }
    }
}
