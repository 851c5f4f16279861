/*
 * Drives a portal visual effect. PortalOpen turns on a dedicated camera, plays an animation and a
 * particle system, and tweens a material's portal intensity up to 1. PortalReset puts the camera,
 * animation, particles and material back to their starting state. Jackpot and BuyAgain fire extra
 * particle bursts on request.
 */
using DG.Tweening;
using UnityEngine;

public class gof : MonoBehaviour
{

    public Camera gofCam;
    public Animation anim;
    public Material sceneMat;
    public ParticleSystem part;
    public ParticleSystem jackpot;
    public ParticleSystem buyAgain;

    private bool _playing;
    // Use this for initialization
    void Start()
    {
        // Only PortalOpen sets _playing to true, so Start skips the reset when the portal was
        // opened before Start ran.
        if (!_playing)
        {
            PortalReset();
        }

        // Clean Graphic
        var vignetteEffect = gofCam.GetComponent<UnityStandardAssets.ImageEffects.VignetteAndChromaticAberration>();
        var dirtyLens = gofCam.GetComponent<LensDirtiness>();
        vignetteEffect.enabled = false;
        dirtyLens.enabled = false;

    }

    public void PortalOpen()
    {
        _playing = true;
        gofCam.enabled = true;
        anim.Play();
        // Tweens the material property from its current value to 1 over 1.3 seconds.
        sceneMat.DOFloat(1f, "_PortalIntensity", 1.3f);
        part.Play();
    }

    public void Jackpot()
    {
        jackpot.Play();
    }

    public void BuyAgain()
    {
        buyAgain.Play();
    }

    public void PortalReset()
    {
        _playing = false;
        gofCam.enabled = false;

        // Stop, Play, Sample, Stop applies the clip's first frame at once and leaves the clip
        // idle, so the animated objects return to their opening pose.
        anim.Stop();
        anim.Play();
        anim.Sample();
        anim.Stop();

        part.Stop();
        jackpot.Stop();

        sceneMat.SetFloat("_PortalIntensity", 0);
    }
}
