/*
 * Caches the main camera's LayeredCamShot_Drift rotation amplitude and velocity at Start, then
 * blends them toward a preset in camShakes. StopShake restores the cached values and zeroes
 * intensity. intensity starts at 0, so it must be set before DoShake or the originals stay in
 * place.
 */
using UnityEngine;

public class CameraShaker : MonoBehaviour {

    public Camera cam;
    [HideInInspector]
    public LayeredCamShot_Drift camDrift;
    public CameraShake [] camShakes;
    private Vector3 rotVelOriginal;
    private float rotAmpOriginal;
    [HideInInspector]
    public float intensity;

    void Start()
    {
        SetupCam();
    }

    void SetupCam(){
        cam = Camera.main;
        if(cam != null)
        {
           camDrift = cam.GetComponent<LayeredCamShot_Drift>();
           rotVelOriginal =  camDrift.rotationVelocity;
           rotAmpOriginal = camDrift.rotationAmplitude;
        }
    }

    public void DoShake(int shake)
    {
        if(camShakes[shake] != null)
        {
            // Blends toward the preset by intensity, so an original of 1, a preset of 5 and an
            // intensity of 0.5 give 3.
            camDrift.rotationAmplitude = Mathf.Lerp(rotAmpOriginal, camShakes[shake].rotAmplitude, intensity);
            camDrift.rotationVelocity = Vector3.Lerp(rotVelOriginal, camShakes[shake].rotVelocity, intensity); ;
        }

    }

    public void StopShake()
    {
        camDrift.rotationAmplitude = rotAmpOriginal;
        camDrift.rotationVelocity = rotVelOriginal;
        intensity = 0;
    }

    [System.Serializable]
    public class CameraShake
    {
        public float rotAmplitude;
        public Vector3 rotVelocity;

    }
}
