/*
 * Plays a short dismiss, freeze or immortal moment for a crew: full-body image, optional text,
 * particles and sound, then a DOTween fade of the actor's CanvasGroup in, hold and out.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

public class CrewDetailSFX : MonoBehaviour
{
	public GameObject dismissCrewActor;
	public WebSprite dismissCrewImg;
	public TextMeshProUGUI momentTxt;

	public ParticleSystem dismissParticle;
	public ParticleSystem freezeParticle;
	public ParticleSystem immortalParticle;

	public AudioClip dismissClip;
	public AudioClip freezeClip;
	public AudioClip immortalClip;

	public float fadeInDuration = 0.3f;
	public float holdDuration = 1.5f;
	public float fadeOutDuration = 0.7f;

	private Sequence _sequence;

	public void DismissMoment(Crew crew)
	{
		PlayMoment(crew, LanguageManager.Get("Dismiss"), dismissParticle, dismissClip);
	}

	public void FreezeMoment(Crew crew)
	{
		PlayMoment(crew, LanguageManager.Get("Freeze"), freezeParticle, freezeClip);
	}

	public void ImmortalMoment(Crew crew)
	{
		PlayMoment(crew, null, immortalParticle, immortalClip);
	}

	private void PlayMoment(Crew crew, string text, ParticleSystem particle, AudioClip clip)
	{
		if (_sequence != null)
		{
			// Completing the running sequence first stops two fades from fighting over the same
			// alpha.
			_sequence.Kill(true);
			_sequence = null;
		}
		if (dismissCrewImg != null)
		{
			dismissCrewImg.ImageRef = crew != null ? crew.full_body : null;
		}
		if (momentTxt != null)
		{
			momentTxt.text = text ?? string.Empty;
		}
		if (particle != null)
		{
			particle.Play();
		}
		UISoundMgr.PlayClip(clip);

		// The actor must carry a CanvasGroup; with the default durations the moment lasts 0.3 +
		// 1.5 + 0.7 = 2.5 seconds.
		CanvasGroup group = dismissCrewActor.GetComponent<CanvasGroup>();
		group.alpha = 0f;
		_sequence = DOTween.Sequence();
		_sequence.Append(group.DOFade(1f, fadeInDuration));
		_sequence.AppendInterval(holdDuration);
		_sequence.Append(group.DOFade(0f, fadeOutDuration));
		// Clears the field so the next moment has nothing to kill.
		_sequence.OnComplete(() => _sequence = null);
	}
}
