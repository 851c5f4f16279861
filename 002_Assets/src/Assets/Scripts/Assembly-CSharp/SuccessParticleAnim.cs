using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// This script animates the success burst particles on the Give Energy Cores screen
/// </summary>
public class SuccessParticleAnim : MonoBehaviour
{
    public Image glow;
    public Image glint;
    public Image streak;
    public GameObject particle1;
    public GameObject particle2;
    public GameObject particle3;

    //animate particles 
    private Sequence particleSeq;

    private float alphaTo = 1;
    private float DurationTo = 1;

    /// <summary>
    /// Triggers the animation when the particles become active in the scene
    /// </summary>
    private void OnEnable()
    {
        // The reference to any previous sequence is dropped, so each enable builds a fresh
        // sequence.
        particleSeq = null;
        // Zero scale and zero alpha on the glint, glow and streak replay the burst from invisible
        // on every enable.
        glint.transform.localScale = new Vector3(0, 0, 0);

        var alphaGlow = new Color();
        var alphaGlint = new Color();
        var alphaStreak = new Color();

        alphaGlow = glow.color;
        alphaGlint = glint.color;
        alphaStreak = streak.color;

        alphaGlow.a = 0;
        alphaGlint.a = 0;
        alphaStreak.a = 0;

        glow.color = alphaGlow;
        glint.color = alphaGlint;
        streak.color = alphaStreak;

        particle1.SetActive(true);
        particle2.SetActive(true);
        particle3.SetActive(true);

        //set the sequence to animate the particles
        particleSeq = DOTween.Sequence();
        // All four tweens are joined and run at once. SetLoops(2, Yoyo) plays the sequence forward
        // and then back, ending at alpha 0 and glint scale 0.
        particleSeq.Join(glow.DOFade(alphaTo, DurationTo)).SetLoops(2, LoopType.Yoyo).SetSpeedBased();
        particleSeq.Join(glint.DOFade(alphaTo, DurationTo)).SetLoops(2, LoopType.Yoyo).SetSpeedBased();
        particleSeq.Join(glint.gameObject.transform.DOScale(new Vector3(1, 1, 1), DurationTo)).SetLoops(2, LoopType.Yoyo).SetSpeedBased();
        particleSeq.Join(streak.DOFade(alphaTo, DurationTo)).SetLoops(2, LoopType.Yoyo).SetSpeedBased() ;
    }

    /// <summary>
    /// Disable particles when NOT active in scene
    /// </summary>
    private void OnDisable()
    {
        // The particles switched on in OnEnable are turned off here, so they restart with the next
        // enable.
        particle1.SetActive(false);
        particle2.SetActive(false);
        particle3.SetActive(false); ;
    }
}
