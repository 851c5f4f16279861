/*
 * Keeps an animation and particle system stopped at Start until Play runs both together.
 */
using UnityEngine;
using DG.Tweening;

public class UnlockSlotEffect : MonoBehaviour {

    public Animation ani;
    public ParticleSystem particles;

	void Start () {
        ani.Stop();
        particles.Stop();
	}

    public void Play()
    {
        ani.Play();
        particles.Play();
    }
}
