/*
 * Post-process scan effect: every image the attached camera renders is blitted through mat.
 * ActivateScan spawns a scan particle from Resources and starts the shader's ring pass, timed from
 * the current time. Start turns on the depth texture, presumably so the shader can read scene
 * depth.
 */
using UnityEngine;
using DG.Tweening;

public class CameraScanFX : MonoBehaviour
{
    public Material mat;
    public Camera cam;
    float dur = 4f;
    // Use this for initialization
    void Start()
    {
        cam = GetComponent<Camera>();
        cam.depthTextureMode = DepthTextureMode.Depth;
        mat.SetFloat("_AlphaFade", 1f);

    }

    public void ActivateScan()
    {
        ScanParticle();
        mat.SetFloat("_StartingTime", Time.time);
        mat.SetFloat("_RunRingPass", 1f);
        mat.SetFloat("_RingPassTimeLength", dur);    

        // From the value 1 that Start and ResetScan set, tweening to 1 leaves the value unchanged,
        // so the tween acts as a dur-second timer that ends in ResetScan.
        mat.DOFloat(1f, "_AlphaFade", dur)
            .OnComplete(() => {
                ResetScan();
            });
    }

    public void ScanParticle() {
      ParticleSystem particle = Instantiate(Resources.Load("Space/Particles/ScanFX", typeof(ParticleSystem))) as ParticleSystem;
      if (particle != null) {
        particle.Play (true);
      }
    }

    public void ResetScan()
    {
        mat.SetFloat("_RunRingPass", 0f);
        mat.SetFloat("_AlphaFade", 1f);
    }
    void OnRenderImage(RenderTexture source, RenderTexture dest)
    {
        Graphics.Blit(source, dest, mat);
    }

}
